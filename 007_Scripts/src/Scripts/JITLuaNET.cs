/*
 * Declares an attribute, limited to methods, whose constructor accepts a Type and keeps nothing.
 */
namespace UniLua
{
    using System;
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t)
        {
        }
    }
}
