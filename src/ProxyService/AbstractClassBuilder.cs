using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace ZALRIVIO.ProxyService
{
    /// <summary>
    /// Emits a class that derives from a base class, has the base class's constructors and
    /// implements TInterface; a subclass writes the body of each interface method.
    /// </summary>
    internal abstract class AbstractClassBuilder<TInterface>
        where TInterface : class
    {
        private readonly Type _baseClass;
        private readonly string _typeName;

        protected AbstractClassBuilder(Type baseClass, string typeName)
        {
            _baseClass = baseClass;
            _typeName = typeName;
        }

        /// <summary>
        /// Writes the body of one interface method.
        /// </summary>
        protected abstract void GenerateMethodImpl(MethodInfo method, Type[] parameterTypes, ILGenerator iLGenerator);

        /// <summary>
        /// Finds an instance method of the base class by name, non-public ones included.
        /// </summary>
        protected MethodInfo GetMethodFromBaseClass(string methodName)
        {
            return _baseClass.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Emits the class in an assembly of its own and returns it.
        /// </summary>
        public Type GenerateType()
        {
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(_typeName), AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(_typeName);
            TypeBuilder typeBuilder = moduleBuilder.DefineType(_typeName, TypeAttributes.Public | TypeAttributes.Class, _baseClass, new[] { typeof(TInterface) });

            // Every constructor that a subclass may call is passed through with its parameters.
            foreach (ConstructorInfo baseConstructor in _baseClass.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
            {
                Type[] parameterTypes = baseConstructor.GetParameters().Select(p => p.ParameterType).ToArray();
                ILGenerator constructorIL = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameterTypes).GetILGenerator();
                constructorIL.Emit(OpCodes.Ldarg_0);
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    constructorIL.Emit(OpCodes.Ldarg, (short)(i + 1));
                }
                constructorIL.Emit(OpCodes.Call, baseConstructor);
                constructorIL.Emit(OpCodes.Ret);
            }

            foreach (MethodInfo method in typeof(TInterface).GetMethods())
            {
                Type[] parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
                MethodBuilder methodBuilder = typeBuilder.DefineMethod(method.Name,
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    method.ReturnType, parameterTypes);
                GenerateMethodImpl(method, parameterTypes, methodBuilder.GetILGenerator());
                typeBuilder.DefineMethodOverride(methodBuilder, method);
            }

            return typeBuilder.CreateType();
        }
    }
}
