using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs a test body as one launch of the game: the game, the stand-ins and the test code are
    /// loaded afresh, so the game's static state starts empty, as in a new process. The body is a
    /// public static method of the test assembly taking and returning plain values; what it throws
    /// fails the test.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "Game", "Stubs", "LitJSON", "Game.Tests", "Example", "xunit.assert" };

        private sealed class LaunchContext : AssemblyLoadContext
        {
            private readonly string _dir = Path.GetDirectoryName(typeof(Isolated).Assembly.Location);

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(_dir, name.Name + ".dll");
                return Fresh.Contains(name.Name) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        public static object Run(Type type, string method, params object[] args)
        {
            Assembly tests = new LaunchContext().LoadFromAssemblyName(typeof(Isolated).Assembly.GetName());
            MethodInfo body = tests.GetType(type.FullName).GetMethod(method, BindingFlags.Public | BindingFlags.Static);
            try
            {
                return body.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                Assert.Fail(e.InnerException.ToString());
                return null;
            }
        }
    }
}
