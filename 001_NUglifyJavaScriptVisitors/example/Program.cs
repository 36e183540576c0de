/*
 * Builds by hand the syntax tree and the global scope for a short strict script, then runs the
 * context validator over them and prints each diagnostic the parser raises. The CompilerError
 * handler is attached before validation so that it sees everything the validator and the
 * hand-raised warning produce. The work goes in a fixed order: Validate, then the parser-side
 * HandleError, then Report, all inside the using block. JSParser says the validator stays
 * installed only for as long as it lives, so the warning must be raised inside that block.
 */
using System;
using NUglify.JavaScript;
using NUglify.JavaScript.Syntax;
using NUglify.JavaScript.Visitors;

namespace Example
{
    /// <summary>
    /// Does the host's part for this script, example.js, which a parser would have read:
    /// <code>
    /// "use strict";
    /// function f(a, a) {
    ///   with (a) {}
    /// }
    /// class B {
    ///   constructor() { super(); }
    /// }
    /// let x;
    /// let x;
    /// </code>
    /// It builds the tree and the scopes, then validates them.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var parser = new JSParser();
            var document = new DocumentContext(parser, "example.js");
            // Every context shares one document, so each diagnostic goes to this parser and names
            // example.js. Lines are 1-based and columns 0-based. For example, At(3, 2) at the with
            // keyword prints as example.js(3,3), because HandleError adds 1 to the column.
            SourceContext At(int line, int column) => new SourceContext(document, line, column);
            parser.CompilerError += (sender, args) =>
            {
                var error = args.Error;
                // Casting ErrorNumber back to JSError prints the enum name; since SyntaxError is
                // 1, number 5 prints as StrictModeNoWith. A diagnostic whose IsError is false
                // prints as warning.
                Console.WriteLine($"{error.File}({error.StartLine},{error.StartColumn}): {(error.IsError ? "error" : "warning")} JS{error.ErrorNumber}: {(JSError)error.ErrorNumber}");
            };

            // Kept in a variable so that its Context can raise the parser's own diagnostic after
            // validation.
            var with = new WithStatement { Context = At(3, 2), WithObject = new LookupExpression { Context = At(3, 8), Name = "a" }, Body = new BlockStatement(At(3, 11)) };
            // Both parameters are named a, and the body is a with statement, in a script whose
            // prologue is "use strict".
            var f = new FunctionObject
            {
                Context = At(2, 0),
                FunctionType = FunctionType.Declaration,
                Binding = new BindingIdentifier { Context = At(2, 9), Name = "f" },
                ParameterDeclarations = new AstNodeList(At(2, 10))
                {
                    new ParameterDeclaration { Context = At(2, 11), Binding = new BindingIdentifier { Context = At(2, 11), Name = "a" } },
                    new ParameterDeclaration { Context = At(2, 14), Binding = new BindingIdentifier { Context = At(2, 14), Name = "a" } }
                },
                Body = new BlockStatement(At(2, 17)) { with }
            };
            var constructor = new FunctionObject
            {
                Context = At(6, 2),
                FunctionType = FunctionType.Method,
                Binding = new BindingIdentifier { Context = At(6, 2), Name = "constructor" },
                ParameterDeclarations = new AstNodeList(At(6, 13)),
                Body = new BlockStatement(At(6, 16))
                {
                    new CallExpression { Context = At(6, 18), Function = new LookupExpression { Context = At(6, 18), Name = "super" }, Arguments = new AstNodeList(At(6, 23)) }
                }
            };
            // Heritage is left unset, so B has no extends clause under its constructor's super()
            // call.
            var b = new ClassNode { Context = At(5, 0), Binding = new BindingIdentifier { Context = At(5, 6), Name = "B" }, Elements = new AstNodeList(At(5, 8)) { constructor } };
            // x1 and x2 are separate nodes with the same name; each goes both into the tree and
            // into the scope's list, so the scope refers to the very nodes that were placed.
            var x1 = new BindingIdentifier { Context = At(8, 4), Name = "x" };
            var x2 = new BindingIdentifier { Context = At(9, 4), Name = "x" };
            var tree = new BlockStatement(At(1, 0))
            {
                new DirectivePrologue { Context = At(1, 0), Value = "use strict" },
                f,
                b,
                new VarDeclaration(At(8, 0)) { new VariableDeclaration { Context = At(8, 4), Binding = x1 } },
                new VarDeclaration(At(9, 0)) { new VariableDeclaration { Context = At(9, 4), Binding = x2 } }
            };

            // The scope is not derived from the tree: the host lists the declared names itself. A
            // null parent means this scope is nobody's child. f is var-declared; B and both x are
            // lexical, added in declaration order so the second x follows the first.
            var global = new ActivationObject(null, ScopeType.Global);
            global.VarDeclaredNames.Add(f.Binding);
            // The cast is needed because ClassNode.Binding is typed AstNode, while the list holds
            // INameDeclaration.
            global.LexicallyDeclaredNames.Add((BindingIdentifier)b.Binding);
            global.LexicallyDeclaredNames.Add(x1);
            global.LexicallyDeclaredNames.Add(x2);

            using (var validator = new ContextValidationVisitor(parser))
            {
                validator.Validate(tree, global);
                // The parser's own warning at the with statement: the validator promotes it to an
                // error, and Report does not repeat it.
                with.Context.HandleError(JSError.StrictModeNoWith);
                validator.Report();
            }
        }
    }
}
