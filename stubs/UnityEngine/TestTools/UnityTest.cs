// Stand-in for UnityEngine.TestTools.UnityTest (the Unity Test Framework's attribute) for NUnit: an
// IEnumerator test method runs through the engine stand-in's player loop, one frame per `yield return
// null`, waiting out yield instructions as a coroutine would. Only the tests project compiles this file.
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
    {
        readonly NUnitTestCaseBuilder m_Builder = new NUnitTestCaseBuilder();

        TestMethod ISimpleTestBuilder.BuildFrom(IMethodInfo method, Test suite)
        {
            // An expected result lets the builder accept the IEnumerator return; Wrap replaces the command
            // that would compare it.
            var parameters = new TestCaseParameters { ExpectedResult = new object() };
            return m_Builder.BuildTestMethod(method, suite, parameters);
        }

        public TestCommand Wrap(TestCommand command) => new EnumeratorCommand(command.Test);

        sealed class EnumeratorCommand : TestCommand
        {
            public EnumeratorCommand(Test test) : base(test) { }

            public override TestResult Execute(TestExecutionContext context)
            {
                var method = ((TestMethod)Test).Method;
                try
                {
                    var routine = (IEnumerator)method.Invoke(context.TestObject, ((TestMethod)Test).Arguments);
                    Run(routine);
                    // Success is set regardless of what was logged. The Unity Test Framework fails
                    // a test on an unexpected Debug.LogError unless LogAssert expects it.
                    context.CurrentResult.SetResult(ResultState.Success);
                }
                catch (Exception e)
                {
                    if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    context.CurrentResult.RecordException(e);
                }
                return context.CurrentResult;
            }

            static void Run(IEnumerator routine)
            {
                var stack = new Stack<IEnumerator>();
                stack.Push(routine);
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    switch (top.Current)
                    {
                        case IEnumerator nested:
                            stack.Push(nested);
                            break;
                        case WaitForSeconds wait:
                            float until = Time.time + wait.m_Seconds;
                            EngineLoop.RunUntil(() => Time.time >= until, double.MaxValue);
                            break;
                        case AsyncOperation operation:
                            EngineLoop.RunUntil(() => operation.isDone, double.MaxValue);
                            break;
                        default:
                            EngineLoop.RunFrames(1);
                            break;
                    }
                }
            }
        }
    }
}
