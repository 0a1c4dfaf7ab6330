/*
 * Supplies one lazily created instance per type, built with Activator on first access; a
 * non-public parameterless constructor is allowed. The QuameNex.Provider class forwards to this
 * one, so both return the same object.
 */
using System;

namespace QuameNex.Common.Provider
{
    /// <summary>
    /// 单例提供者
    /// </summary>
    public static class SingletonProvider<T> where T : class
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance { get { return _instance.Value; } }
    }
}

namespace QuameNex.Provider
{
    /// <summary>
    /// Provider.SingletonProvider（同一个单例）
    /// </summary>
    public static class SingletonProvider<T> where T : class
    {
        public static T Instance { get { return Common.Provider.SingletonProvider<T>.Instance; } }
    }
}
