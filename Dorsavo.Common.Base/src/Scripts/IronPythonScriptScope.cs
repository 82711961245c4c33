/*
 * Hosts IronPython as a script scope. One runtime and one engine are shared by every instance; the
 * static constructor creates them once, loads this library's assembly and runs an embedded
 * GlobalScript.py against the builtin module. Each instance owns its own ScriptScope, seeded with
 * the classes registered in ScriptImportor, and compiles text into delegates inside that scope.
 * CreateLambda wraps an expression as a Python lambda, CreateCallScript wraps a statement block as
 * a named def, and CreateSetExpression builds an assignment on top of CreateCallScript.
 * GetDependencyItems parses an expression and uses the nested walker to collect member paths that
 * start at ActiveObject.
 */
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using IronPython.Hosting;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Dorsavo.Scripts
{
    internal sealed class IronPythonScriptScope : TelleraScriptScope
    {
        #region ###字段及构造函数
        /// <summary>
        /// Created once per process. All instances compile and run through this engine, so names
        /// GlobalScript.py places in the builtin module are visible in every scope.
        /// </summary>
        private static ScriptRuntime _scriptRuntime;
        private static ScriptEngine _scriptEngine;
        private ScriptScope _scriptScope;
        /// <summary>
        /// Per-instance count that gives each generated function a distinct name within this scope.
        /// </summary>
        private int _counter;

        static IronPythonScriptScope()
        {
            _scriptRuntime = Python.CreateRuntime();
            _scriptEngine = _scriptRuntime.GetEngine("py");
            ImportGlobalDefault();
        }

        /// <summary>
        /// 导入GlobalScript脚本文件
        /// </summary>
        private static void ImportGlobalDefault()
        {
            Assembly assm = typeof(TelleraScriptScope).Assembly;
            
            // Loading the assembly into the runtime lets Python code import its namespaces and
            // types.
            _scriptRuntime.LoadAssembly(assm);  //加载EmsScriptScope所在程序集
            // The resource name is the assembly's simple name followed by
            // .Scripts.GlobalScript.py. If no resource has that name, the stream is null, the
            // reader cannot be built, and the static constructor fails.
            string scriptBlock;
            //读取EmsScriptScope嵌入的脚本资源
            using (System.IO.Stream stream = assm.GetManifestResourceStream(assm.GetName().Name+".Scripts.GlobalScript.py"))
            {
                using (System.IO.TextReader reader = new System.IO.StreamReader(stream))
                {
                    scriptBlock = reader.ReadToEnd();
                }
            }
            // Running the script with the builtin module as its scope makes its top-level names
            // behave like Python builtins, so every scope created later can reach them.
            _scriptEngine.CreateScriptSourceFromString(scriptBlock, Microsoft.Scripting.SourceCodeKind.Statements).Compile().Execute(Python.GetBuiltinModule(_scriptRuntime));
        } 
        #endregion

        public IronPythonScriptScope()
        {
            this._scriptScope = _scriptEngine.CreateScope();
            // Registered classes are instantiated at construction, so classes scanned after this
            // instance was created are not available in it.
            ScriptImportor.ImportScriptClass(this._scriptScope);
        }

        /// <summary>
        /// 获取对象域中指定标识符的值
        /// </summary>
        /// <param name="name">标识符</param>
        public override object GetVariable(string name)
        {
            return this._scriptScope.GetVariable(name);
        }

        /// <summary>
        /// 设置对象域中指定标识符的值
        /// </summary>
        public override void SetVariable(string name, object value)
        {
            this._scriptScope.SetVariable(name, value);
        }

        /// <summary>
        /// 获取表达式中的依赖项名称集合
        /// </summary>
        /// <param name="lambdaExpression"></param>
        /// <returns>按从前到后的顺序返回依赖项集合</returns>
        public override string[] GetDependencyItems(string lambdaExpression)
        {
            if (string.IsNullOrEmpty(lambdaExpression))
            {
                throw new ArgumentNullException("lambdaExpression");
            }
            // The text is only parsed as a single Python expression and never executed, so the
            // names it uses need not exist in any scope.
            PythonAst ast = Parser.CreateParser(new Microsoft.Scripting.Runtime.CompilerContext(DefaultContext.Default.LanguageContext.CreateSnippet(lambdaExpression, Microsoft.Scripting.SourceCodeKind.Expression), new PythonCompilerOptions(), Microsoft.Scripting.ErrorSink.Default), new PythonOptions()).ParseTopExpression();
            DependencyWalker dependencyWalker = new DependencyWalker(lambdaExpression);
            ast.Walk(dependencyWalker);

            // Paths are returned in the order the walker recorded them.
            return dependencyWalker.Expressions.ToArray();
        }
        /// <summary>
        /// 创建Lambda表达式
        /// </summary>
        /// <typeparam name="T">lambdaExpression表达式的委托类型</typeparam>
        /// <param name="lambdaExpression">不含形参和lambda关键字的表达式 如：value!=null&&value.ToString()!=""</param>
        /// <returns></returns>
        public override T CreateLambda<T>(string lambdaExpression)
        {
            if (string.IsNullOrEmpty(lambdaExpression))
            {
                throw new ArgumentNullException("lambdaExpression");
            }
            string pars = string.Empty;
            try
            {
                MethodInfo invokeMethodInfo = typeof(T).GetMethod("Invoke");
                if (invokeMethodInfo == null)
                {
                    throw new TelleraException("CreateLambda<T>中T不是委托类型！");
                }
                ParameterInfo[] arguments = invokeMethodInfo.GetParameters();
                if (arguments.Length > 0)
                {
                    // For a delegate with parameters (row, value), pars becomes " row,value" and
                    // the compiled text is "lambda row,value: <expression>". With no parameters it
                    // is "lambda: <expression>". The Python parameter names therefore come from
                    // the delegate's declared parameter names.
                    pars = " " + arguments[0].Name;
                    for (int i = 1; i < arguments.Length; i++)
                    {
                        pars = pars + "," + arguments[i].Name;
                    }
                }
                string funAst = "lambda" + pars + ": " + lambdaExpression;
                // Evaluating the lambda in this instance's scope binds its free names to that
                // scope, and Execute<T> converts the resulting Python function to the delegate
                // type T.
                return _scriptEngine.CreateScriptSourceFromString(funAst, Microsoft.Scripting.SourceCodeKind.Expression).Compile().Execute<T>(this._scriptScope);
            }
            catch (Exception e)
            {
                // Any failure, including the delegate check above, is rewrapped with T and the
                // expression text, and the original exception is kept as the inner exception.
                throw new TelleraException(string.Format("CreateLambda失败，T={0}，lambdaExpression={1}", typeof(T), lambdaExpression), e);
            }
        }

        /// <summary>
        /// 创建脚本代码块
        /// </summary>
        /// <typeparam name="T">scriptBlock代码块的委托类型</typeparam>
        /// <param name="scriptBlock">不含函数定义的代码块，参数名取自委托的形参</param>
        /// <returns></returns>
        public override T CreateCallScript<T>(string scriptBlock)
        {
            if (string.IsNullOrEmpty(scriptBlock))
            {
                throw new ArgumentNullException("scriptBlock");
            }
            string pars = string.Empty;
            try
            {
                //获取委托类型的参数信息
                MethodInfo invokeMethodInfo = typeof(T).GetMethod("Invoke");
                if (invokeMethodInfo == null)
                {
                    throw new TelleraException("CreateCallScript<T>中T不是委托类型！");
                }
                ParameterInfo[] arguments = invokeMethodInfo.GetParameters();
                if (arguments.Length > 0)
                {
                    // Unlike CreateLambda, no leading space is added, because the names go
                    // straight inside the def's parentheses.
                    pars = arguments[0].Name;
                    for (int i = 1; i < arguments.Length; i++)
                    {
                        pars = pars + "," + arguments[i].Name;
                    }
                }
                // The counter produces the names __f1, __f2 and so on, so each call defines a new
                // function and earlier delegates keep their own code.
                this._counter++;
                string funName = "__f" + this._counter.ToString();

                // Line endings are normalised to \n, then every line is indented two spaces to
                // form the function body. For example, "x=1\r\nreturn x" becomes "  x=1\n  return
                // x" under "def __f3(row):".
                scriptBlock = scriptBlock.Replace("\r\n", "\n").Replace("\r", "\n");
                scriptBlock = "  " + scriptBlock.Replace("\n", "\n  ");

                string codes = "def " + funName + "(" + pars + "):\n" + scriptBlock;
                // Running the def first adds the function to this scope. The second call then
                // evaluates its name to fetch it as delegate T.
                _scriptEngine.CreateScriptSourceFromString(codes, Microsoft.Scripting.SourceCodeKind.Statements).Compile().Execute(this._scriptScope);
                return _scriptEngine.CreateScriptSourceFromString(funName, Microsoft.Scripting.SourceCodeKind.Expression)
                    .Compile().Execute<T>(this._scriptScope);
            }
            catch (Exception e)
            {
                // scriptBlock here is the rewritten, indented text, not the text the caller
                // passed.
                throw new TelleraException(string.Format("CreateCallScript失败，T={0}，scriptBlock={1}", typeof(T), scriptBlock), e);
            }
        }

        /// <summary>
        /// 导入代码块
        /// </summary>
        /// <param name="scriptBlock"></param>
        public override void ImportScript(string scriptBlock)
        {
            if (string.IsNullOrEmpty(scriptBlock))
            {
                throw new ArgumentNullException("scriptBlock");
            }
            string codes = string.Empty;
            try
            {
                codes = scriptBlock;
                // The block runs as statements in this instance's scope, so any functions or
                // variables it defines stay available to lambdas and scripts compiled here later.
                _scriptEngine.CreateScriptSourceFromString(codes, Microsoft.Scripting.SourceCodeKind.Statements).Compile().Execute(this._scriptScope);
            }
            catch (Exception e)
            {
                // Unlike the other methods, this wraps failures in ApplicationException, not
                // TelleraException.
                throw new ApplicationException(string.Format("ImportScript失败，scriptBlock={0}", scriptBlock),e);
            }
        }

        /// <summary>
        /// 创建设值委托
        /// </summary>
        /// <param name="leftExpression">如：row[data["field"]]</param>
        /// <returns></returns>
        public override SetValueDelegate CreateSetExpression(string leftExpression)
        {
            // For row[data["field"]] the body becomes row[data["field"]]=value, compiled as a def
            // whose parameters take SetValueDelegate's declared names. Names in the target and
            // value resolve to those parameters or to this scope.
            leftExpression = leftExpression + "=value";
            return this.CreateCallScript<SetValueDelegate>(leftExpression);
        }

        #region ###内部类
        /// <summary>
        /// Collects dotted paths rooted at ActiveObject from a parsed expression. Member accesses
        /// push names onto a stack, and when the ActiveObject parameter is reached the stack is
        /// popped into one path. A bare name other than ActiveObject clears the stack, and a
        /// constant right after a comma extends the last path.
        /// </summary>
        class DependencyWalker : PythonWalker
        {
            private Stack<string> _stack;
            private string _orignalExpression;
            public List<string> Expressions;
            public DependencyWalker(string expression)
            {
                this._orignalExpression = expression;
                this._stack = new Stack<string>();
                this.Expressions = new List<string>();
            }

            private void PushStack(string item)
            {
                if (string.IsNullOrEmpty(item))
                {
                    return;
                }
                this._stack.Push(item);
            }

            public override bool Walk(MemberExpression node)
            {
                // The target's text is split on ':' and only targets whose text contains a colon
                // are handled. The part after the first colon is taken as the name the member is
                // read from.
                string[] memberItems = node.Target.ToString().Split(new[] { ':' });
                if (memberItems.Length > 1)
                {
                    string memberName = node.Name.ToString();
                    if (this._stack.Count > 0)
                    {
                        // A member equal to the stack top is not pushed again, so the same name
                        // visited twice in a row appears once in the path.
                        if (this._stack.Peek() != memberName)
                        {
                            this.PushStack(memberName);
                        }
                    }
                    else
                    {
                        this.PushStack(memberName);
                    }

                    string parameterName = memberItems[1];
                    this.PushStack(parameterName);
                    if (parameterName == "ActiveObject")
                    {
                        StringBuilder expr = new StringBuilder();
                        // Items come out last-pushed first and are joined with dots. The final pop
                        // empties the stack for the next path.
                        while (this._stack.Count > 1)
                        {
                            expr.Append(this._stack.Pop()).Append(".");
                        }
                        expr.Append(this._stack.Pop());
                        this.Expressions.Add(expr.ToString());
                    }
                }
                return base.Walk(node);
            }

            public override bool Walk(NameExpression node)
            {
                string nodeName = node.Name.ToString();
                if (nodeName != "ActiveObject")
                {
                    // Any name other than ActiveObject starts a new chain, dropping the members
                    // gathered so far.
                    this._stack.Clear();
                }
                return base.Walk(node);
            }

            public override bool Walk(ConstantExpression node)
            {
                int lastIndex = this.Expressions.Count - 1;
                if (lastIndex > -1)
                {
                    // The text to the left of the constant is cut from the original expression
                    // using the node's column, which counts from 1, and trailing spaces are
                    // trimmed. Only a constant that directly follows a comma is used. For example,
                    // a later argument "Name" after the last path P adds P.Name.
                    string orignalLeftPart = this._orignalExpression.Substring(0, node.Start.Column - 1).TrimEnd(new[] { ' ' });
                    if (orignalLeftPart.EndsWith(","))
                    {
                        // Null or empty constants add nothing.
                        if (node.Value != null && !string.IsNullOrEmpty(node.Value.ToString()))
                        {
                            string dependecy = this.Expressions[lastIndex] + "." + node.Value.ToString();
                            this.Expressions.Add(dependecy);
                        }
                    }

                }


                return base.Walk(node);
            }


        }
        #endregion
    }
}
