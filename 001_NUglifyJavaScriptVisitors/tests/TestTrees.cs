/*
 * Builds small NUglify JavaScript syntax trees by hand, runs the context validation visitor over
 * them and returns the error numbers the parser reported. The Js factories assemble the nodes:
 * blocks, bindings, parameters, functions, classes, calls, unary expressions and scope
 * declarations. Host.Check then gives each node that has no context a source context, validates
 * the tree against an optional scope and calls Report. It collects the errors the parser raises
 * through its CompilerError event. A tree must be complete before Check, because placement walks
 * the finished tree once.
 */
using NUglify.JavaScript;
using NUglify.JavaScript.Syntax;
using NUglify.JavaScript.Visitors;

namespace JavaScriptVisitors.Tests
{
    /// <summary>
    /// Builds what a parser would hand the validator, gives each node a line of its own, and keeps
    /// what the parser reports.
    /// </summary>
    internal sealed class Host
    {
        public readonly JSParser Parser = new JSParser();
        /// <summary>
        /// Filled only by the CompilerError handler subscribed in the constructor; Check reads it
        /// after validation ends.
        /// </summary>
        public readonly List<NUglify.UglifyError> Errors = new List<NUglify.UglifyError>();
        private readonly DocumentContext document;
        private int line;

        public Host(bool strictMode = false)
        {
            // Check hands this same parser to the validator, so the strict-mode setting reaches
            // validation.
            Parser.Settings.StrictMode = strictMode;
            document = new DocumentContext(Parser, "test.js");
            Parser.CompilerError += (sender, args) => Errors.Add(args.Error);
        }

        public T Place<T>(T node) where T : AstNode
        {
            node.Context ??= new SourceContext(document, ++line, 2);
            // Null entries are skipped before recursing.
            foreach (var child in node.Children.Where(child => child != null))
            {
                Place(child);
            }
            return node;
        }

        public static JSError[] Check(BlockStatement tree, ActivationObject scope = null, bool strictMode = false)
        {
            var host = new Host(strictMode);
            using (var validator = new ContextValidationVisitor(host.Parser))
            {
                validator.Validate(host.Place(tree), scope);
                // Report runs after Validate and before the using block disposes the validator;
                // the error list is read only afterwards.
                validator.Report();
            }
            return host.Errors.Select(error => (JSError)error.ErrorNumber).ToArray();
        }
    }

    internal static class Js
    {
        /// <summary>
        /// Adds nodes in the given order and returns the same list, so the factories below can stay
        /// single expressions.
        /// </summary>
        private static T Fill<T>(T list, AstNode[] nodes) where T : NodeList<AstNode>
        {
            foreach (var node in nodes)
            {
                list.Add(node);
            }
            return list;
        }

        public static BlockStatement Block(params AstNode[] statements) => Fill(new BlockStatement(), statements);

        public static BlockStatement Strict(params AstNode[] statements)
        {
            // The directive prologue becomes the block's first statement, ahead of the given
            // statements.
            return Block(statements.Prepend(new DirectivePrologue { Value = "use strict" }).ToArray());
        }

        public static BindingIdentifier Id(string name) => new BindingIdentifier { Name = name };

        public static LookupExpression Ref(string name) => new LookupExpression { Name = name };

        public static VarDeclaration Var(AstNode binding, AstNode initializer = null)
        {
            return new VarDeclaration { new VariableDeclaration { Binding = binding, Initializer = initializer } };
        }

        public static ParameterDeclaration Param(string name, AstNode initializer = null) => new ParameterDeclaration { Binding = Id(name), Initializer = initializer };

        public static AstNodeList List(params AstNode[] nodes) => Fill(new AstNodeList(), nodes);

        public static AstNodeList Params(params string[] names) => List(names.Select(name => Param(name)).ToArray());

        public static FunctionObject Function(FunctionType type, AstNodeList parameters, BlockStatement body, string name = null, bool isAsync = false, bool isGenerator = false)
        {
            // A null name leaves Binding null, which is how Arrow gets an unnamed function.
            return new FunctionObject { FunctionType = type, ParameterDeclarations = parameters, Body = body, Binding = name == null ? null : Id(name), IsAsync = isAsync, IsGenerator = isGenerator };
        }

        public static FunctionObject Function(params AstNode[] body) => Function(FunctionType.Declaration, Params(), Block(body), "f");

        public static FunctionObject Arrow(params AstNode[] body) => Function(FunctionType.ArrowFunction, Params(), Block(body));

        public static ClassNode Class(AstNode heritage, params AstNode[] elements) => new ClassNode { Binding = Id("C"), Heritage = heritage, Elements = List(elements) };

        public static FunctionObject Method(string name, params AstNode[] body) => Function(FunctionType.Method, Params(), Block(body), name);

        public static CallExpression Call(AstNode function, bool inBrackets = false) => new CallExpression { Function = function, Arguments = List(), InBrackets = inBrackets };

        public static UnaryExpression Unary(JSToken token) => new UnaryExpression { OperatorToken = token, Operand = Ref("x") };

        /// <summary>
        /// Adds names to the scope's lexical and var name collections and returns the same scope,
        /// so it can be passed straight to Check.
        /// </summary>
        public static ActivationObject Declare(ActivationObject scope, INameDeclaration[] lexical, params INameDeclaration[] vars)
        {
            foreach (var name in lexical)
            {
                scope.LexicallyDeclaredNames.Add(name);
            }
            foreach (var name in vars)
            {
                scope.VarDeclaredNames.Add(name);
            }
            return scope;
        }
    }
}
