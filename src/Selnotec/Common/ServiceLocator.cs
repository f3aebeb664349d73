/*
 * Resolves services from two fixed tables, one keyed by name and one by type, and builds a new
 * instance on every call. An unknown key throws KeyNotFoundException from the dictionary lookup. A
 * T that the built object does not fit throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Selnotec.Domain.Repository;
using Selnotec.Domain.Repository.Accounts;

namespace Selnotec.Common
{
    /// <summary>
    /// 按名称或类型取服务：adoNetUnitOfWorkFactory 和 IAccountRepos
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<string, Func<object>> byName = new Dictionary<string, Func<object>>
        {
            { "adoNetUnitOfWorkFactory", () => new AdoNetUnitOfWorkFactory() }
        };

        private static readonly Dictionary<Type, Func<object>> byType = new Dictionary<Type, Func<object>>
        {
            { typeof(IAccountRepos), () => new AccountRepos() }
        };

        public static T GetObject<T>(string name)
        {
            return (T)byName[name]();
        }

        public static T GetService<T>()
        {
            return (T)byType[typeof(T)]();
        }
    }
}
