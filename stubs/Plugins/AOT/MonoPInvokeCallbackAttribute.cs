// Stand-in for the Swim social SDK's own copy of the AOT MonoPInvokeCallback attribute (marks a static method that native code calls back);
// the engine stand-in holds AOT.MonoPInvokeCallbackAttribute for the files that import AOT.
using System;

namespace Swim.Social
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
