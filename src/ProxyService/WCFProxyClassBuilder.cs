using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.ServiceModel;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.CodeDom;

namespace ZALRIVIO.ProxyService 
{
    /// <summary>
    /// Emits a ClientBase&lt;TInterface&gt; subclass in which each interface method forwards its
    /// arguments to the same method on Channel.
    /// </summary>
    internal class WCFProxyClassBuilder<TInterface> : AbstractClassBuilder<TInterface>
        where TInterface : class
    {
        public WCFProxyClassBuilder()
            : base(typeof(ClientBase<TInterface>), "DynamicClientProxy")
        {
        }

        /// <summary>
        /// Emits a subclass of another base class that has a Channel property of TInterface.
        /// </summary>
        public WCFProxyClassBuilder(Type baseClass, string typeName)
            : base(baseClass, typeName)
        {
        }

        protected override void GenerateMethodImpl(MethodInfo method, Type[] parameterTypes, ILGenerator iLGenerator)
        {
            // Load this on to the stack
            iLGenerator.Emit(OpCodes.Ldarg_0);

            // Get the Channel property from the ClientBase class
            var channelProperty = GetMethodFromBaseClass("get_Channel");

            // Call get_Channel() property on this
            iLGenerator.EmitCall(OpCodes.Call, channelProperty, null);

            var methodParameters = method.GetParameters();
            for (int i = 0; i < parameterTypes.Length; i++)
            {
                // Argument 0 is this, so method parameter i is loaded from argument i + 1. For
                // example, the second parameter is argument 2.
                iLGenerator.Emit(OpCodes.Ldarg, (short)(i + 1));
            }

            // Whatever the channel call returns stays on the stack and becomes the proxy method's
            // return value.
            iLGenerator.Emit(OpCodes.Callvirt, method);
            iLGenerator.Emit(OpCodes.Ret);
        }
    }
}
