/*
 * Exercises the OrderTask data access class against Server, which answers registered stored
 * procedures and command-text fragments and records every request it receives. Each test calls the
 * class and then checks Server.Requests in send order: command text, bound values, transaction id
 * and outcome. The tests cover task insert and update with their product suggestions, drawing
 * complaint tasks for an executor, how conditions are spliced into queries and call-back reports,
 * stored procedures bound slot by slot, and plain text commands, including department group
 * maintenance. Assertion indexes depend on the exact order of calls in each test, so adding or
 * reordering a call shifts them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.CS;
using Selnotec.ERP.Model.CS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.CS
{
    public class OrderTaskTests : StandInTest
    {
        public OrderTaskTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Fixed day used as the task's OffTime and as report bounds, so assertions can compare
        /// exact DateTime values.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        /// <summary>
        /// Builds a fresh task with ID 500 and two product suggestions. The second suggestion
        /// leaves ProductName and Size unset, which is how the tests show that unset strings are
        /// sent as empty strings. Advice is never set, so it reaches the insert procedure as
        /// DBNull. Each call returns a new object, so clearing its suggestion list in one test
        /// cannot affect another.
        /// </summary>
        private static CSWorkInfo Task()
        {
            return new CSWorkInfo
            {
                ID = 500, CategoryID = "31", Title = "少件", FormCode = 9001, Problem = "少一件", Level = 2, ToDept = "D01", CurrentExecutor = "E001", OffTime = Day, Creator = "E009",
                ProductSuggests = new List<CsWorkProductSuggest> { new CsWorkProductSuggest { ProductCode = "SKU1", ProductName = "衬衫", Size = "L" }, new CsWorkProductSuggest { ProductCode = "SKU2" } }
            };
        }

        /// <summary>
        /// Insert sends the task procedure and then one row insert per suggestion, 1+2 requests.
        /// Update sends its procedure, deletes the task's suggestions and inserts them again, 1+1+2
        /// requests. That gives the count of seven checked below.
        /// </summary>
        [Fact]
        public void InsertAndUpdateWriteTheTaskAndItsProductSuggestionsInOneCommittedUnit()
        {
            // The @id output is a long. Insert hands it back as the string "500", and that string
            // also becomes the TaskId of every suggestion row.
            Server.Procedure("ProcOrderTaskInsertEx2", "", call => new Answer { Outputs = { ["@id"] = 500L } });
            Server.Procedure("ProcOrderTaskUpdateEx2", "", call => new Answer { Outputs = { ["@rs"] = true } });
            Server.Query("Insert into OrderTaskProductSuggest Values", call => Answer.Affected(1));
            // The delete is matched on its full text, so the task id 500 must be written into the
            // command text itself.
            Server.Query("Delete From OrderTaskProductSuggest Where TaskId=500", call => Answer.Affected(2));
            var dal = new OrderTask();

            string id = dal.Insert(Task());
            bool updated = dal.Update(Task(), "E002");

            Assert.Equal("500", id);
            Assert.True(updated);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(7, r.Length);
            // The insert procedure gets FormCode as a long, the executor from CurrentExecutor and
            // the creator as @InputMan. The unset Advice goes as DBNull.
            Assert.Equal(new object[] { "31", "少件", 9001L, 2, "E001", Day, "E009", DBNull.Value }, new[] { r[0]["@CategoryID"], r[0]["@Title"], r[0]["@FormCode"], r[0]["@Level"], r[0]["@Executor"], r[0]["@OffTime"], r[0]["@InputMan"], r[0]["@Advice"] });
            // Suggestion rows bind seven values in order: task id, code, name, then the unset
            // fields as empty strings, with Size in sixth place.
            Assert.Equal(new object[] { "500", "SKU1", "衬衫", "", "", "L", "" }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "500", "SKU2", "" }, new[] { r[2]["@TaskId"], r[2]["@ProductCode"], r[2]["@Size"] });
            // The update procedure takes the numeric id and the operator passed to Update, not the
            // task's Creator.
            Assert.Equal(new object[] { 500L, "E002" }, new[] { r[3]["@id"], r[3]["@oper"] });
            // r[4] is the delete of the existing suggestions, so r[5] is the first suggestion
            // inserted again.
            Assert.Equal("500", r[5]["@TaskId"]);
            // Insert's three requests share one transaction and Update's four share another, and
            // neither rolled back.
            Assert.Single(r.Take(3).Select(x => x.TransactionId).Distinct());
            Assert.Single(r.Skip(3).Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AFailedSuggestionRollsBackTheTaskAndAnEmptySuggestionListDeletesNothing()
        {
            Server.Procedure("ProcOrderTaskInsertEx2", "", call => new Answer { Outputs = { ["@id"] = 500L } });
            Server.Procedure("ProcOrderTaskUpdateEx2", "", call => new Answer { Outputs = { ["@rs"] = false } });
            // Error 8152 fails the very first suggestion insert, so the second suggestion is never
            // sent.
            Server.Query("Insert into OrderTaskProductSuggest Values", call => Answer.Fail(8152, "String or binary data would be truncated."));
            var dal = new OrderTask();

            // The exception escapes Insert, and both the task procedure and the failed row insert
            // are rolled back.
            Assert.Throws<SqlException>(() => dal.Insert(Task()));
            CSWorkInfo task = Task();
            // With no suggestions, Update sends only its procedure and no delete, so the whole
            // test records just three requests.
            task.ProductSuggests.Clear();
            // Update returns false because the procedure's @rs output is false, even though its
            // transaction still commits.
            Assert.False(dal.Update(task, "E002"));

            Assert.Equal(new[] { TransactionOutcome.RolledBack, TransactionOutcome.RolledBack, TransactionOutcome.Committed }, Server.Requests.Select(x => x.Outcome));
        }

        [Fact]
        public void ComplaintTasksAreDrawnUpToFiveWithinTheLimitAndEachOneLogged()
        {
            // The count handler captures left, so changing it between calls changes how many slots
            // the executor still has.
            int left = 15;
            // The pool is captured the same way. Reassigning it changes which task ids the next
            // draw sees.
            DataTable pool = Data.Table("taskId", Data.Row(501L), Data.Row(502L));
            Server.Query("select 15-count(taskId) from ordertask(nolock)", call => Answer.Scalar(left));
            // The pool query only takes tasks whose current executor is the literal written in
            // this text.
            Server.Query("taskId from ordertask(nolock) where currentexecutor='05691'", call => Answer.Rows(pool));
            Server.Query("update orderTask set CurrentExecutor=@Executor", call => Answer.Affected(1));
            Server.Query("insert into ordertasklog values(", call => Answer.Affected(1));
            var dal = new OrderTask();

            // With 15 slots left, the draw asks for top 5 and gets 501 and 502. For each it sends
            // an update and then a log insert, giving six requests and a result of 2, all
            // committed.
            int drawn = dal.GetFiveComplaintTask("E001");
            Request[] r = Server.Requests.ToArray();
            // With no slots left, only the count query is sent and the call returns 0.
            left = 0;
            int full = dal.GetFiveComplaintTask("E001");
            // Three slots shrink the draw to top 3, and an empty pool makes the call return -1.
            left = 3;
            pool = Data.Table("taskId");
            int none = dal.GetFiveComplaintTask("E001");
            // Registering the log insert again, now failing, makes the next draw update task 501
            // and then hit the failure. The call returns -2 instead of throwing.
            Server.Query("insert into ordertasklog values(", call => Answer.Fail(547, "conflict"));
            pool = Data.Table("taskId", Data.Row(501L));
            int failed = dal.GetFiveComplaintTask("E001");

            Assert.Equal(new[] { 2, 0, -1, -2 }, new[] { drawn, full, none, failed });
            Assert.Contains("select top 5 taskId", r[1].Text);
            Assert.Contains("where taskId=501", r[2].Text);
            // The log text writes the task id as a literal, while the executor stays a parameter
            // that is used twice.
            Assert.Equal("insert into ordertasklog values(502,@Executor,@Executor,'领取投诉工单','系统自动分配',getdate(),'')", r[5].Text);
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
            // Every request that has parameters binds the executor passed to the call.
            Assert.All(r.Where(x => x.Parameters.Count > 0), x => Assert.Equal("E001", x["@Executor"]));
            // The requests after the first call are the count of the 0 result, then the count and
            // the top 3 select of the -1 call.
            Assert.Contains("select top 3 taskId", Server.Requests[r.Length + 2].Text);
            // Every later call rolls back, whether it found no slots, no tasks or a failing log
            // insert.
            Assert.All(Server.Requests.Skip(r.Length), x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        [Fact]
        public void QueriesPlaceTheirConditionAndCallBackReportsJoinTheEmployeeLists()
        {
            var texts = new List<string>();
            // Each handler keeps the full command text for the assertions below and answers one
            // row. This one serves the two plain queries, and the other two serve the five
            // call-back reports.
            Server.Query("FROM View_CSWork (nolock)", call => { texts.Add(call.Text); return Data.One("TaskID", 500L); });
            Server.Query("From OrderTask(nolock) ot", call => { texts.Add(call.Text); return Data.One("事件编号", 500L); });
            Server.Query("From ordertask(nolock) o", call => { texts.Add(call.Text); return Data.One("事件编号", 500L); });
            var dal = new OrderTask();

            // A plain condition is appended after the view's FROM clause.
            dal.Query(" where TaskStatus=1");
            // Text before # is placed ahead of the SELECT, here a leading WITH clause. Text after
            // it becomes the condition.
            dal.Query("with t as (select 1 x)# where TaskStatus=2");
            // Employee lists arrive already quoted and are spliced into in(...) lists. A null or
            // empty extra condition adds nothing, while a non-empty one lands just before the
            // trailing Order by. Each report answers one row, so the sum is 5.
            int rows = dal.GetPhoneSaleCallBackData(Day, Day.AddDays(1), null, "'E001'", "'E009'").Rows.Count
                + dal.GetFrontServiceCallBackData(Day, Day.AddDays(1), " and formCode=9001", "'E002'", "'E009'").Rows.Count
                + dal.GetWebServiceCallBackData(Day, Day.AddDays(1), "", "'E003'", "'E009'").Rows.Count
                + dal.GetSyntheticServiceCallBackData(Day, Day.AddDays(1), " and formCode=9001", "'E004'", "'E009'").Rows.Count
                + dal.GetComplainingCallBackData(Day, Day.AddDays(1), " and formCode=9001", "'E009'").Rows.Count;

            Assert.Equal(5, rows);
            Assert.EndsWith("FROM View_CSWork (nolock) where TaskStatus=1", Data.Squeeze(texts[0]));
            Assert.StartsWith("with t as (select 1 x) SELECT TaskID", Data.Squeeze(texts[1]));
            Assert.EndsWith("(nolock) where TaskStatus=2", Data.Squeeze(texts[1]));
            // texts[2] is the phone sale report: creators come from the first list, and operators
            // must be outside the second.
            Assert.Contains("Where inputMan in('E001')", texts[2]);
            Assert.Contains("oper not in('E009')", texts[2]);
            Assert.EndsWith(") ) Order by inputMan", texts[2]);
            Assert.EndsWith(") ) and formCode=9001 Order by inputMan", texts[3]);
            Assert.Contains("Where inputMan in('E003')", texts[4]);
            // The synthetic report requires the operator to be in its list instead of excluding
            // it.
            Assert.Contains("and oper in('E004')", texts[5]);
            Assert.EndsWith(" and formCode=9001 Order by inputMan", texts[5]);
            // The complaint report keeps tasks with status -1 inside a log time window. It matches
            // when the listed employee is the operator or the creator, then groups and orders by
            // operator.
            Assert.Contains("taskStatus=-1) and (( logTime>=", texts[6]);
            Assert.Contains("and Oper in('E009')) or ( inputMan in('E009')", texts[6]);
            Assert.EndsWith("')) and formCode=9001 group by o.taskid,oper,employeeName,title,formCode,phone order by oper", texts[6]);
        }

        [Fact]
        public void ProceduresTakeTheirValuesInSlotOrderAndReturnTheirOutputs()
        {
            // Leading slots shared by the task procedures. Each Procedure registration declares
            // the parameter list that values are bound to in order.
            const string task = "@TaskID bigint, @Oper nvarchar(20), ";
            Server.Procedure("ProcOrderTaskInsertExceptionalOrder", "@FormCode bigint, @TypeID int, @Problem nvarchar(500), @Oper nvarchar(20), @Trace nvarchar(200), @TaskID bigint output", call => new Answer { Outputs = { ["@TaskID"] = 600L } });
            Server.Procedure("ProcOrderTaskInsertStockDiff", "@FormCode bigint, @Problem nvarchar(500), @Oper nvarchar(20), @Ip nvarchar(30)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskExceptionalOrderEnd", "@FormCode bigint, @TypeID int, @Oper nvarchar(20), @Log nvarchar(200), @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = true } });
            Server.Procedure("ProcOrderTaskUpdateExeCount", task + "@Comment nvarchar(1000)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskUpdateExecutor", task + "@DeliverTo nvarchar(20), @Comment nvarchar(1000), @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = true } });
            Server.Procedure("ProcOrderTaskUpdateExecutorEx", task + "@DeptID nvarchar(20), @DeliverTo nvarchar(20), @Comment nvarchar(1000), @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = true } });
            // This variant's @Rs output is false, so UpdateExecutorNotLog returns false.
            Server.Procedure("ProcOrderTaskUpdateExecutorEx_IsOutputLog", task + "@DeptID nvarchar(20), @DeliverTo nvarchar(20), @Comment nvarchar(1000), @IsOutputLog bit, @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = false } });
            Server.Procedure("ProcOrderTaskUpdateBackEx", task + "@Comment nvarchar(1000)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskUpdateBackEx1", task + "@Comment nvarchar(1000)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskCloseExpressTimeOut", task + "@OperName nvarchar(20), @Ip nvarchar(30), @IsUpdateOrderStatus bit", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskCloseStockDiff", task + "@OperName nvarchar(20), @Ip nvarchar(30), @Remark nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskStatByTime2", "@Begin datetime, @End datetime, @Dept nvarchar(20)", call => Data.One("n", 1));
            Server.Procedure("ProcOrderTaskStatPeopleByTime2", "@Begin datetime, @End datetime, @Dept nvarchar(20)", call => Data.One("n", 2));
            Server.Procedure("ProcOrderTaskTraceUpdate", "@TaskID int, @IsTrace int, @TraceTime datetime, @TraceComment nvarchar(500), @Oper nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskTraceEnd", "@TaskID int, @TraceResult nvarchar(500), @Oper nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskDataOutput", "", call => Data.One("n", 3));
            // Raw content holding a comma, a tab and a CRLF, to show how GetAfterSalesData
            // rewrites text.
            Server.Procedure("ProcGetAfterSalesData", "", call => Data.One("内容", "a,b\tc\r\nd"));
            // Only the condition "1=1" yields a row and outputs. Any other condition gets an empty
            // table and no outputs, and the paging method then reads 0 records and 0 pages.
            Server.Procedure("ProcTaskFormPagingByCondition", "", call => "1=1".Equals(call["@condition"])
                ? new Answer { Tables = { Data.Table("TaskID", Data.Row(500L)) }, Outputs = { ["@records"] = 41, ["@pages"] = 3 } } : Answer.Rows(Data.Table("TaskID")));
            var dal = new OrderTask();

            // The long @TaskID output comes back as a string.
            Assert.Equal("600", dal.ExceptionalOrderInsert(9001, 7, "拦截"));
            dal.StockDiffInsert(9001, "库存不符", "E001", "ip");
            Assert.True(dal.ExceptionalOrderEnd(9001, 7, "E001", "ip"));
            dal.IncCounter(500, "E001", "催");
            Assert.True(dal.UpdateExecutor(500, "E001", "E002", "转"));
            Assert.True(dal.UpdateExecutor(500, "E001", "D01", "E002", "转"));
            // Same procedure family as the call before, but with @IsOutputLog bound to false.
            Assert.False(dal.UpdateExecutorNotLog(500, "E001", "D01", "E002", "转"));
            dal.SetBack(500, "E001", "退回");
            dal.SetBack1(500, "E001", "退回");
            dal.CloseExpressTimeOut(500, "E001", "张三", "ip", true);
            dal.CloseStockDiff(500, "E001", "张三", "ip", "关");
            // StatByTime and StatPeopleByTime return DataSets, while TaskQueryCSV returns a
            // DataTable. The three fill requests 11, 12 and 13 in that order.
            Assert.Equal(new object[] { 1, 2, 3 }, new object[] { dal.StatByTime(Day, Day, "D01").Tables[0].Rows[0][0], dal.StatPeopleByTime(Day, Day, "D01").Tables[0].Rows[0][0], dal.TaskQueryCSV("x").Rows[0][0] });
            dal.TaskTraceUpdate(500, 1, Day, "跟踪", "E001");
            dal.TaskTraceEnd(500, "完", "E001");
            // Half-width commas become full-width commas, and tab, CR and LF each become one
            // space. So a,b, tab, c, CR, LF, d turns into a，b c  d, with the two spaces coming
            // from CR and LF.
            Assert.Equal("a，b c  d", dal.GetAfterSalesData(Day, Day.AddDays(1)).Rows[0]["内容"]);
            DataSet page = dal.PagingByCondition("1=1", 20, 2, out int records, out int pages);
            dal.PagingByCondition("1=2", 20, 1, out int noRecords, out int noPages);

            // The second paging call got no outputs and reports zeros.
            Assert.Equal(new object[] { 500L, 41, 3, 0, 0 }, new object[] { page.Tables[0].Rows[0]["TaskID"], records, pages, noRecords, noPages });
            Request[] r = Server.Requests.ToArray();
            // ExceptionalOrderInsert fills its operator and trace slots with fixed texts of its
            // own rather than with arguments.
            Assert.Equal(new object[] { 9001L, 7, "拦截", "系统", "组合销售,部分商品缺货" }, r[0].Parameters.Take(5).Select(p => p.Value));
            // The first four values are the form code, the type and two fixed texts.
            Assert.Equal(new object[] { 9001L, 7, "系统", "订单拦截完成" }, r[2].Parameters.Take(4).Select(p => p.Value));
            // r[6] is UpdateExecutorNotLog: numeric id, operator, department, new executor,
            // comment, then the log flag false.
            Assert.Equal(new object[] { 500L, "E001", "D01", "E002", "转", false }, r[6].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(new object[] { 500L, "E001", "张三", "ip", true }, r[9].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { Day, Day, "D01" }, r[11].Parameters.Select(p => p.Value));
            // The trace procedure declares @TaskID int, so 500 arrives as an int rather than a
            // long.
            Assert.Equal(new object[] { 500, 1, Day, "跟踪", "E001" }, r[14].Parameters.Select(p => p.Value));
            // GetAfterSalesData binds its range as @begin and @end.
            Assert.Equal(new object[] { Day, Day.AddDays(1) }, new[] { r[16]["@begin"], r[16]["@end"] });
            Assert.Equal(new object[] { "1=1", 20, 2 }, r[17].Parameters.Take(3).Select(p => p.Value));
        }

        [Fact]
        public void TextCommandsCarryTheTaskAndAnswerFromTheirRows()
        {
            Server.Query("update OrderTask set TaskStatus=", call => Answer.Affected(1));
            Server.Query("update OrderTask set Level=", call => Answer.Affected(1));
            Server.Query("Select 1 from OrderTask Where FormCode=9001", call => Answer.Scalar(1));
            Server.Query("select 1 from OrderTask where TaskID=500", call => Answer.Scalar(1));
            Server.Query("select 1 from OrderTask where formCode=9002", call => Answer.Empty);
            Server.Query("select TaskStatus from OrderTask where TaskID=500", call => Answer.Scalar(2));
            Server.Query("e.EmployeeNO=t.CurrentExecutor", call => Answer.Scalar("e1@x.com"));
            Server.Query("e.EmployeeNO=t.Distributor", call => Answer.Empty);
            // Trace sign lookups: id 1 answers IsTrace 1, id 2 answers 0, id 3 answers DBNull, and
            // any other id gets no row.
            Server.Query("SELECT * FROM OrderTask where TaskID=@TaskID", call => Answer.Rows("1".Equals(call["@TaskID"]) ? Data.Table("IsTrace", Data.Row(1)) : "2".Equals(call["@TaskID"]) ? Data.Table("IsTrace", Data.Row(0)) : "3".Equals(call["@TaskID"]) ? Data.Table("IsTrace", Data.Row(DBNull.Value)) : Data.Table("IsTrace")));
            Server.Query("FROM View_ExceptionalOrdersEx", call => Data.One("FormCode", 9001L));
            Server.Query("from View_ExceptionalChanges", call => Data.One("FormCode", 9002L));
            Server.Query("from OrderTaskStatus", call => Answer.Rows(Data.Table("StatusID,StatusName", Data.Row(1, "处理中"))));
            Server.Query("from View_CSWork where TaskID=500", call => Data.One("TaskID", 500L));
            Server.Query("from OrderTaskProductSuggest where TaskID=500", call => Data.One("ProductCode", "SKU1"));
            Server.Query("FROM OrderTask where Taskstatus='3' and", call => Data.One("CurrentExecutor", "E001"));
            Server.Query("from View_CSWorkExport", call => Data.One("订单号", 9001L));
            Server.Query("from deptGroup where isDelete=0 and groupNo=@GroupNo", call => Data.One("employeeNo", "E001"));
            Server.Query("select groupNo,codeDesc,d.employeeNo", call => Data.One("groupNo", "G1"));
            Server.Query("select codeNo,codeDesc from statuscodeinfo", call => Data.One("codeNo", "G1"));
            Server.Query("select employeeNo from deptgroup(nolock) d where employeeNo in(@EmployeeNo0)", call => Data.One("employeeNo", "E001"));
            Server.Query("from ordertasklog(nolock) o left join employee", call => Data.One("taskId", 500L));
            Server.Query("from OrderTaskProductSuggest(nolock) ots", call => Data.One("taskId", 500L));
            Server.Query("Insert Into DeptGroup Values", call => Answer.Affected(1));
            Server.Query("Update deptgroup set", call => Answer.Affected(1));
            var dal = new OrderTask();

            // Status 2 also stamps LastHandleTime, status 10 stamps ResolveTime, and other
            // statuses set only the status. Task id and status are written into the text.
            dal.UpdateStatus(500, 2);
            dal.UpdateStatus(500, 10);
            dal.UpdateStatus(500, 3);
            // A null second argument is sent as an empty string, ahead of the task id.
            dal.OrderTaskUpdateStatus("500", null);
            // IncLevel writes the level and OffTime as literals and only touches tasks below level
            // 5 whose status is not 10.
            dal.IncLevel(500, 3, Day);
            // The existence checks are true when a value comes back and false on an empty answer.
            Assert.Equal(new[] { true, true, false }, new[] { dal.IsStockDiff(9001), dal.IsValidDiffByTaskID(500), dal.IsValidDiffByFormCode(9002) });
            // GetStatus turns the scalar 2 into "2", and a mail lookup with no result gives an
            // empty string.
            Assert.Equal(new[] { "2", "e1@x.com", "" }, new[] { dal.GetStatus(500), dal.GetExecutorMail("500"), dal.GetDistributorMail("500") });
            // Only IsTrace equal to 1 counts. A value of 0, DBNull, no row, and a null id sent as
            // an empty @TaskID all give false.
            Assert.Equal(new[] { true, false, false, false }, new[] { dal.CheckTraceSign("1"), dal.CheckTraceSign("2"), dal.CheckTraceSign("3"), dal.CheckTraceSign(null) });
            Assert.Equal(9001L, dal.ListExceptional("FormCode", " where 1=1").Tables[0].Rows[0][0]);
            Assert.Equal(9002L, dal.ListExceptionalChanges(" where 1=1").Tables[0].Rows[0][0]);
            Assert.Equal("处理中", dal.GetStatusTable().Rows[0]["StatusName"]);
            // Both readers come from separate commands and are read together before they are
            // disposed.
            using (IDataReader model = dal.GetModel(500), suggest = dal.GetOrderTaskProductSuggest(500))
            {
                Assert.True(model.Read() && suggest.Read());
                Assert.Equal(new object[] { 500L, "SKU1" }, new[] { model["TaskID"], suggest["ProductCode"] });
            }
            Assert.Equal("E001", dal.QueryExist("FormCode=9001").Rows[0][0]);
            Assert.Equal(9001L, dal.QueryForExport(" where 1=1").Rows[0][0]);
            // Five lookups, one row each. Employee ids passed already quoted are turned into
            // numbered parameters.
            Assert.Equal(5, new[] { dal.GetEmployeeNoByGroupNo("G1"), dal.GetAllDeptGroupEmployees(), dal.GetAllDeptGroup(), dal.GetDeptGroupEmployeesByEmployeeIds("'E001'"), dal.GetCommentsByTaskIds("500") }.Sum(t => t.Rows.Count));
            Assert.Single(dal.GetProductSuggestByTaskIds("500").Rows);
            // Both task-id lookups turn the id list into numbered parameters, here just @TaskId0.
            Assert.Equal(new object[] { "500", "500" }, Server.Requests.Where(x => x.Text.Contains("taskid in(@TaskId0)")).Select(x => x["@TaskId0"]));
            // Empty or null id lists return null.
            Assert.Null(dal.GetCommentsByTaskIds(""));
            Assert.Null(dal.GetProductSuggestByTaskIds(null));
            // Marks where the group maintenance requests start.
            int before = Server.Requests.Count;
            // Insert splits the comma list and sends one insert per employee, both in one
            // transaction. Update turns its list into numbered parameters with the space after the
            // comma trimmed. Delete strips the quotes and flags the rows as deleted.
            dal.InsertDeptGroupEmployees("E001,E002", "G1", "E009");
            dal.UpdateDeptGroupEmployees("E001, E002", "G2", "E009");
            dal.DeleteDeptGroupEmployees("'E001'", "E009");

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "update OrderTask set TaskStatus=2,LastHandleTime=getdate() where TaskID=500", "update OrderTask set TaskStatus=10,ResolveTime=getdate() where TaskID=500", "update OrderTask set TaskStatus=3 where TaskID=500" }, r.Take(3).Select(x => x.Text));
            Assert.Equal(new object[] { "", "500" }, r[3].Parameters.Select(p => p.Value));
            Assert.StartsWith("update OrderTask set Level=3,OffTime='", r[4].Text);
            Assert.EndsWith("' where TaskID=500  and Level<5 and TaskStatus<>10", r[4].Text);
            // r[14] is CheckTraceSign(null) and r[9] the executor mail lookup, and both bind the
            // id as a string.
            Assert.Equal(new[] { "", "500" }, new[] { r[14]["@TaskID"], r[9]["@TaskID"] });
            Request[] groups = r.Skip(before).ToArray();
            Assert.Equal(new object[] { "G1", "E001", "E009", "E002", "G2", "E009" }, new[] { groups[0]["@GroupNo"], groups[0]["@EmployeeNo"], groups[0]["@Creator"], groups[1]["@EmployeeNo"], groups[2]["@GroupNo"], groups[3]["@Updater"] });
            Assert.Equal(TransactionOutcome.Committed, groups[1].Outcome);
            // Both group inserts share a transaction, which commits after the second insert.
            Assert.Equal(groups[0].TransactionId, groups[1].TransactionId);
            Assert.EndsWith("Where employeeno in (@EmployeeNo0,@EmployeeNo1)", groups[2].Text);
            Assert.Equal(new object[] { "E001", "E002", "E001" }, new[] { groups[2]["@EmployeeNo0"], groups[2]["@EmployeeNo1"], groups[3]["@EmployeeNo0"] });
            Assert.Contains("isDelete=1", groups[3].Text);
        }
    }
}
