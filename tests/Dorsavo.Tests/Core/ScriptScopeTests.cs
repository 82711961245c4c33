using System;
using Dorsavo.Scripts;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class ScriptScopeTests
    {
        public delegate object CalcDelegate();

        [Fact]
        public void EvaluatesAnExpressionWithTheGlobalFunctions()
        {
            TelleraScriptScope scope = TelleraScriptScope.Create();
            scope.SetVariable("price", 12);

            var calc = scope.CreateLambda<CalcDelegate>("IIF(IsNull(None), Int32('3') * price, 0)");

            Assert.Equal(36, calc());
        }

        [Fact]
        public void CallScriptSetsAValueOnTheActiveObject()
        {
            TelleraScriptScope scope = TelleraScriptScope.Create();
            var row = new System.Collections.Generic.Dictionary<string, object>();

            SetValueDelegate set = scope.CreateSetExpression("ActiveObject['NAME']");
            set(row, "张三");
            var get = scope.CreateLambda<GetValueDelegate>("NVL(ActiveObject['NAME'], '') + '!'");

            Assert.Equal("张三!", get(row));
            Assert.Equal(new[] { "ActiveObject.Items.Count" }, scope.GetDependencyItems("ActiveObject.Items.Count + 1"));
        }
    }
}
