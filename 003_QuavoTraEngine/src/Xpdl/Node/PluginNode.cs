/*
 * Calls one plugin method by name: loads the assembly, finds the class and its public method, and
 * invokes the method on a new instance.
 */
using System;
using System.Reflection;

namespace QuavoTra.Engine.Xpdl.Node
{
    /// <summary>
    /// 插件节点：按活动实现中的名称调用程序集中的方法
    /// </summary>
    public class PluginNode
    {
        private readonly ActivityEntity _activity;

        public PluginNode(ActivityEntity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// 载入程序集，创建其中的类，以 args 调用指定方法，返回方法的结果
        /// </summary>
        public object InvokeMethod(TaskImplementDetail implement, object[] args)
        {
            Type type = Assembly.Load(implement.Assembly).GetType(implement.ModelClass, true);
            MethodInfo method = type.GetMethod(implement.Method);
            if (method == null)
                throw new MissingMethodException(implement.ModelClass, implement.Method);
            // Each call creates a fresh instance through the parameterless constructor. Exceptions
            // thrown by the method arrive wrapped in TargetInvocationException.
            return method.Invoke(Activator.CreateInstance(type), args);
        }
    }
}
