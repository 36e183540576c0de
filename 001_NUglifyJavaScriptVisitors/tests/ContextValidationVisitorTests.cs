/*
 * Tests the context validator on hand-built trees. Two tests read the rendered diagnostics from
 * host.Errors and compare them as text, built with Describe and At. All the other tests compare
 * the sequence of JSError values that Host.Check returns, in report order, where None means no
 * diagnostics. Each case checks one context rule, such as strictness, function and loop nesting,
 * class heritage or scope kind.
 */
using NUglify;
using NUglify.JavaScript;
using NUglify.JavaScript.Syntax;
using NUglify.JavaScript.Visitors;
using Xunit;
using static JavaScriptVisitors.Tests.Js;

namespace JavaScriptVisitors.Tests
{
    public class ContextValidationVisitorTests
    {
        /// <summary>
        /// An empty expected sequence: Assert.Equal compares sequences element by element, so this
        /// matches only a run with no diagnostics.
        /// </summary>
        private static readonly JSError[] None = new JSError[0];

        /// <summary>
        /// Uses the same shape as the example program's output, but without the JS prefix, so a
        /// test can assert severity, place and kind in one string.
        /// </summary>
        private static string Describe(UglifyError error)
        {
            return $"{error.File}({error.StartLine},{error.StartColumn}): {(error.IsError ? "error" : "warning")} {(JSError)error.ErrorNumber}";
        }

        /// <summary>
        /// Adds 1 to the node's 0-based column to match the 1-based column that HandleError
        /// reports. The file name test.js is fixed, so the nodes must sit in a document of that
        /// name.
        /// </summary>
        private static string At(AstNode node, string rest)
        {
            return $"test.js({node.Context.StartLineNumber},{node.Context.StartColumn + 1}): {rest}";
        }

        /// <summary>
        /// Expects the violations in tree order, each one reported once and as an error.
        /// </summary>
        [Fact]
        public void ValidateThenReport_GivesEachViolationOnceAsAnError()
        {
            var host = new Host();
            var ret = new ReturnStatement();
            var with = new WithStatement { WithObject = Ref("o"), Body = Block() };
            var first = Id("x");
            var second = Id("x");
            var tree = host.Place(Strict(ret, with, Var(first), Var(second)));

            using (var validator = new ContextValidationVisitor(host.Parser))
            {
                // The lexical names are listed first, then second, so the repeat is reported at
                // the second x, as the assertion shows.
                validator.Validate(tree, Declare(new ActivationObject(null, ScopeType.Global), new[] { first, second }));
                validator.Report();
            }

            Assert.Equal(new[] { At(ret, "error BadReturn"), At(with, "error StrictModeNoWith"), At(second, "error DuplicateLexicalDeclaration") }, host.Errors.Select(Describe));
        }

        /// <summary>
        /// Expects the with warning raised by the parser to come out as an error, and Report then
        /// does not repeat it. The forced BadReturn passes through once, with no second copy from
        /// Report. A SyntaxError at the continue stays a warning, because it is not the violation
        /// found there, and Report still adds BadContinue. Once the validator is disposed, the same
        /// with warning is no longer promoted.
        /// </summary>
        [Fact]
        public void ParserDiagnostic_AtAViolation_IsPromotedAndNotRepeated_UntilDispose()
        {
            var host = new Host();
            var ret = new ReturnStatement();
            var with = new WithStatement { WithObject = Ref("o"), Body = Block() };
            var next = new ContinueStatement();
            var tree = host.Place(Strict(ret, with, next));
            var validator = new ContextValidationVisitor(host.Parser);

            // Passing a null scope is accepted; no lexical names are then checked.
            validator.Validate(tree, null);
            with.Context.HandleError(JSError.StrictModeNoWith);
            ret.Context.HandleError(JSError.BadReturn, true);
            next.Context.HandleError(JSError.SyntaxError);
            validator.Report();
            // Disposed by an explicit call rather than a using block, so that a diagnostic can
            // still be raised afterwards.
            validator.Dispose();
            with.Context.HandleError(JSError.StrictModeNoWith);

            Assert.Equal(new[]
            {
                At(with, "error StrictModeNoWith"),
                At(ret, "error BadReturn"),
                At(next, "warning SyntaxError"),
                At(next, "error BadContinue"),
                At(with, "warning StrictModeNoWith")
            }, host.Errors.Select(Describe));
        }

        [Fact]
        public void StrictCode_CannotBindEvalOrArguments()
        {
            Assert.Equal(new[] { JSError.StrictVarName }, Host.Check(Strict(Var(Id("eval")))));
            Assert.Equal(new[] { JSError.StrictVarName }, Host.Check(Strict(Var(List(Id("a"), Id("arguments")), Ref("o")))));
            Assert.Equal(new[] { JSError.StrictParamName }, Host.Check(Strict(Function(FunctionType.Declaration, Params("eval"), Block()))));
            Assert.Equal(new[] { JSError.StrictFunctionName }, Host.Check(Strict(Function(FunctionType.Declaration, Params(), Block(), "arguments"))));
            Assert.Equal(new[] { JSError.StrictCatchVariable }, Host.Check(Strict(new TryStatement { TryBlock = Block(), CatchParameter = Param("eval"), CatchBlock = Block() })));
            Assert.Equal(new[] { JSError.StrictVarName }, Host.Check(Block(Var(Id("eval"))), strictMode: true));
            Assert.Equal(None, Host.Check(Block(Var(Id("eval")), Function(FunctionType.Declaration, Params("arguments"), Block(), "eval"))));
        }

        /// <summary>
        /// Repeated parameter names are expected to pass only in a sloppy function declaration
        /// whose parameters are all simple. A strict body, an arrow function, a method, or a
        /// default value on any parameter each turn the repeat into an error.
        /// </summary>
        [Fact]
        public void DuplicateParameters_AreAllowedOnlyInASloppySimpleFunction()
        {
            Assert.Equal(None, Host.Check(Block(Function(FunctionType.Declaration, Params("a", "a"), Block()))));
            Assert.Equal(new[] { JSError.StrictModeDuplicateArgument }, Host.Check(Block(Function(FunctionType.Declaration, Params("a", "a"), Strict()))));
            Assert.Equal(new[] { JSError.StrictModeDuplicateArgument }, Host.Check(Block(Function(FunctionType.ArrowFunction, Params("a", "a"), Block()))));
            Assert.Equal(new[] { JSError.StrictModeDuplicateArgument }, Host.Check(Block(Function(FunctionType.Method, Params("a", "a"), Block(), "m"))));
            Assert.Equal(new[] { JSError.StrictModeDuplicateArgument }, Host.Check(Block(Function(FunctionType.Declaration, List(Param("a"), Param("a", Ref("b"))), Block()))));
        }

        [Fact]
        public void UseStrict_InAFunctionWithNonSimpleParameters_IsAnError()
        {
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Function(FunctionType.Declaration, List(Param("a", Ref("b"))), Strict()))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Function(FunctionType.Declaration, List(new ParameterDeclaration { Binding = Id("a"), HasRest = true }), Strict()))));
            Assert.Equal(None, Host.Check(Strict(Function(FunctionType.Declaration, List(Param("a", Ref("b"))), Block()))));
            Assert.Equal(None, Host.Check(Block(Function(FunctionType.Declaration, List(Param("a", Ref("b"))), Block(Ref("x"), new DirectivePrologue { Value = "use strict" })))));
        }

        /// <summary>
        /// These cases show where await and yield are allowed. Await in an async function's default
        /// value is an error, and yield as a generator's parameter name is a keyword. Both are fine
        /// inside an async generator, and both are errors at the top of a script. A static block
        /// forbids await even inside an async function. A module body allows await, and a for await
        /// outside an async function is an error.
        /// </summary>
        [Fact]
        public void AwaitAndYield_FollowTheirContext()
        {
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Function(FunctionType.Declaration, List(Param("a", Unary(JSToken.Await))), Block(), "f", isAsync: true))));
            Assert.Equal(new[] { JSError.KeywordUsedAsIdentifier }, Host.Check(Block(Function(FunctionType.Declaration, Params("yield"), Block(), "g", isGenerator: true))));
            Assert.Equal(None, Host.Check(Block(Function(FunctionType.Declaration, Params(), Block(Unary(JSToken.Yield), Unary(JSToken.Await)), "g", isAsync: true, isGenerator: true))));
            Assert.Equal(new[] { JSError.SyntaxError, JSError.SyntaxError }, Host.Check(Block(Unary(JSToken.Await), Unary(JSToken.Yield))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Function(FunctionType.Declaration, Params(), Block(Class(null, Function(FunctionType.StaticBlock, Params(), Block(Unary(JSToken.Await))))), "f", isAsync: true))));
            Assert.Equal(None, Host.Check(Block(new ModuleDeclaration { Body = Block(Unary(JSToken.Await)) })));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(new ForInStatement { IsAwait = true, Variable = Var(Id("a")), Collection = Ref("o"), Body = Block() })));
        }

        /// <summary>
        /// Return is expected to need an enclosing function, and a module body or a static block
        /// does not count as one. Continue needs a loop, and a function boundary hides any loop
        /// outside it.
        /// </summary>
        [Fact]
        public void ReturnAndContinue_NeedAFunctionAndALoop()
        {
            Assert.Equal(new[] { JSError.BadReturn }, Host.Check(Block(new ReturnStatement())));
            Assert.Equal(None, Host.Check(Block(Function(new ReturnStatement()))));
            Assert.Equal(new[] { JSError.BadReturn }, Host.Check(Block(new ModuleDeclaration { Body = Block(new ReturnStatement()) })));
            Assert.Equal(new[] { JSError.BadReturn }, Host.Check(Block(Class(null, Function(FunctionType.StaticBlock, Params(), Block(new ReturnStatement()))))));
            Assert.Equal(new[] { JSError.BadContinue }, Host.Check(Block(new ContinueStatement())));
            Assert.Equal(None, Host.Check(Block(new IterationStatement { Body = Block(new ContinueStatement()) })));
            Assert.Equal(new[] { JSError.BadContinue }, Host.Check(Block(new IterationStatement { Body = Block(Function(new ContinueStatement())) })));
        }

        /// <summary>
        /// A super() call is expected to pass in the constructor of a class with heritage, whether
        /// the constructor is named by Binding or by LiteralName, and also inside an arrow within
        /// that constructor. A super() call fails without heritage and in any other method. super.x
        /// and super[...] (inBrackets) are fine in any method but are errors in a plain function.
        /// new.target is fine in an arrow inside a function, but not in an arrow at the top level.
        /// </summary>
        [Fact]
        public void SuperAndNewTarget_NeedTheirContext()
        {
            Assert.Equal(None, Host.Check(Block(Class(Ref("A"), Method("constructor", Call(Ref("super")), Arrow(Call(Ref("super"))))))));
            var literalConstructor = new FunctionObject { FunctionType = FunctionType.Method, LiteralName = new LiteralExpression { Value = "constructor" }, ParameterDeclarations = Params(), Body = Block(Call(Ref("super"))) };
            Assert.Equal(None, Host.Check(Block(Class(Ref("A"), literalConstructor))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Class(null, Method("constructor", Call(Ref("super")))))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Class(Ref("A"), Method("m", Call(Ref("super")))))));
            Assert.Equal(None, Host.Check(Block(Class(null, Method("m", new MemberExpression { Root = Ref("super"), Name = "x" }, Call(Ref("super"), inBrackets: true))))));
            Assert.Equal(new[] { JSError.SyntaxError, JSError.SyntaxError }, Host.Check(Block(Function(new MemberExpression { Root = Ref("super"), Name = "x" }, Call(Ref("super"), inBrackets: true)))));
            Assert.Equal(None, Host.Check(Block(Function(Arrow(new MemberExpression { Root = Ref("new"), Name = "target" })))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Arrow(new MemberExpression { Root = Ref("new"), Name = "target" }))));
        }

        /// <summary>
        /// Arguments is an error in a field initializer, and still an error inside an arrow there,
        /// but a regular function nested in the initializer hides it.
        /// </summary>
        [Fact]
        public void Arguments_IsForbiddenInAFieldInitializer_ButNotInANestedFunction()
        {
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Class(null, new ClassField { Binding = Id("x"), Initializer = Ref("arguments") }))));
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Block(Class(null, new ClassField { Binding = Id("x"), Initializer = Arrow(Ref("arguments")) }))));
            Assert.Equal(None, Host.Check(Block(Class(null, new ClassField { Binding = Id("x"), Initializer = Function(Ref("arguments")) }))));
        }

        /// <summary>
        /// In sloppy code, let as a binding and static as a lookup are both fine; strict code
        /// rejects both. Class is rejected everywhere. Field names are exempt from these checks.
        /// </summary>
        [Fact]
        public void Keywords_DependOnStrictness()
        {
            Assert.Equal(None, Host.Check(Block(Var(Id("let")), Ref("static"))));
            Assert.Equal(new[] { JSError.KeywordUsedAsIdentifier, JSError.KeywordUsedAsIdentifier }, Host.Check(Strict(Var(Id("let")), Ref("static"))));
            Assert.Equal(new[] { JSError.KeywordUsedAsIdentifier }, Host.Check(Block(Var(Id("class")))));
            Assert.Equal(None, Host.Check(Block(Class(null, new ClassField { Binding = Id("static") }, new ClassField { Binding = Id("class") }))));
        }

        /// <summary>
        /// Only the In token on OperatorContext is used here, to mark the loop as for-in. A with
        /// statement, or a for-in whose variable has an initializer, is expected to be an error
        /// only in strict code; a for-in variable without an initializer passes.
        /// </summary>
        [Fact]
        public void WithAndForInInitializers_AreErrorsInStrictCodeOnly()
        {
            Assert.Equal(new[] { JSError.StrictModeNoWith }, Host.Check(Strict(new WithStatement { WithObject = Ref("o"), Body = Block() })));
            Assert.Equal(None, Host.Check(Block(new WithStatement { WithObject = Ref("o"), Body = Block() })));
            var forIn = new SourceContext(null, 1, 0, JSToken.In);
            Assert.Equal(new[] { JSError.SyntaxError }, Host.Check(Strict(new ForInStatement { Variable = Var(Id("a"), Ref("b")), OperatorContext = forIn, Collection = Ref("o"), Body = Block() })));
            Assert.Equal(None, Host.Check(Block(new ForInStatement { Variable = Var(Id("a"), Ref("b")), OperatorContext = forIn, Collection = Ref("o"), Body = Block() })));
            Assert.Equal(None, Host.Check(Strict(new ForInStatement { Variable = Var(Id("a")), OperatorContext = forIn, Collection = Ref("o"), Body = Block() })));
        }

        /// <summary>
        /// Three lexical x give two errors, one for each repeat. A var e in a catch block whose
        /// parameter is also e gives none. The two function declarations clash only in a lexical or
        /// module scope; a function scope accepts them.
        /// </summary>
        [Fact]
        public void LexicalDeclarations_CannotRepeat()
        {
            var x = new[] { Id("x"), Id("x"), Id("x") };
            Assert.Equal(new[] { JSError.DuplicateLexicalDeclaration, JSError.DuplicateLexicalDeclaration }, Host.Check(Block(Var(x[0]), Var(x[1]), Var(x[2])), Declare(new ActivationObject(null, ScopeType.Global), new[] { x[0], x[1] }, x[2])));

            var e = new[] { Id("e"), Id("e") };
            var catchParameter = new ParameterDeclaration { Binding = e[0] };
            var tree = Block(new TryStatement { TryBlock = Block(), CatchParameter = catchParameter, CatchBlock = Block(Var(e[1])) });
            Assert.Equal(None, Host.Check(tree, Declare(new CatchScope(null, catchParameter), new[] { e[0] }, e[1])));

            foreach (var scope in new ActivationObject[] { new ActivationObject(null, ScopeType.Function), new ActivationObject(null, ScopeType.Lexical), new ModuleScope(null) })
            {
                var functions = new[] { Function(), Function() };
                var errors = Host.Check(Block(functions), Declare(scope, functions.Select(function => function.Binding).ToArray()));
                Assert.Equal(scope.ScopeType == ScopeType.Function ? None : new[] { JSError.DuplicateLexicalDeclaration }, errors);
            }
        }
    }
}
