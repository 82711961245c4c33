/*
 * Exercises TelleraScriptScope, which compiles script text into typed delegates: an expression
 * lambda that reads scope variables and the global helper functions, and a multi-line call script
 * that uses the delegate's parameters by their names, data and value.
 */
using System.Collections.Generic;
using Dorsavo.Scripts;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class ScriptScopeTests
    {
        public delegate object CalcDelegate();

        public delegate void ChangedDelegate(IDictionary<string, object> data, object value);

        [Fact]
        public void EvaluatesAnExpressionWithTheGlobalFunctions()
        {
            TelleraScriptScope scope = TelleraScriptScope.Create();
            scope.SetVariable("price", 12);

            // None is null, so IIF takes its first branch: Int32('3') gives 3, and 3 times price
            // 12 is 36.
            var calc = scope.CreateLambda<CalcDelegate>("IIF(IsNull(None), Int32('3') * price, 0)");

            Assert.Equal(36, calc());
        }

        [Fact]
        public void RunsAMultiLineCallScript()
        {
            TelleraScriptScope scope = TelleraScriptScope.Create();
            var data = new Dictionary<string, object>();

            var changed = scope.CreateCallScript<ChangedDelegate>(
                "if IsNull(value):\r\n  data['STATE'] = 'empty'\r\nelse:\r\n  data['STATE'] = String(value) + '!'");
            changed(data, 5);

            Assert.Equal("5!", data["STATE"]);
        }
    }
}
