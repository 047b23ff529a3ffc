/*
 * Checks that a plugin node loads a class by assembly and type name, calls the named method with
 * the given arguments and returns its result, and throws when the method does not exist.
 */
using System;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Engine.Xpdl.Node;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The class the plugin node reflects into: it is named through `TaskImplementDetail`, not
    /// referenced directly.
    /// </summary>
    public class PluginTarget
    {
        public string Greet(string name) { return "hello " + name; }
    }

    public class PluginNodeTests
    {
        /// <summary>
        /// Points the implementation at this test assembly and at `PluginTarget`, so that only the
        /// method name differs between cases.
        /// </summary>
        private static TaskImplementDetail Implement(string method)
        {
            return new TaskImplementDetail { Assembly = "QuavoTra.Tests", ModelClass = "QuavoTra.Tests.PluginTarget", Method = method };
        }

        [Fact]
        public void CallsTheNamedMethodAndReturnsItsResult()
        {
            var node = new PluginNode(new ActivityEntity());
            Assert.Equal("hello Ann", node.InvokeMethod(Implement("Greet"), new object[] { "Ann" }));
            // A method name the class lacks surfaces as `MissingMethodException` instead of
            // returning null.
            Assert.Throws<MissingMethodException>(() => node.InvokeMethod(Implement("Missing"), new object[0]));
        }
    }
}
