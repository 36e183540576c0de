/*
 * Checks context-sensitive JavaScript rules over a parsed tree and its scope chain, after scopes
 * are resolved. It walks the tree with a Context struct of flags (strict mode, await, yield,
 * return, new.target, super and arguments permissions), saving a copy at each block, class, field,
 * module or function and restoring it on the way out. Violations are collected instead of raised,
 * and Report later emits only those the parser has not already reported as errors at the same
 * place. The constructor subscribes to the parser's CompilerError event and registers the visitor
 * on the parser, so the expected order is construct, Validate, Report, then Dispose to undo both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUglify.JavaScript.Syntax;

namespace NUglify.JavaScript.Visitors
{
    /// <summary>
    /// Validates context-sensitive grammar after variable resolution has established the
    /// lexical scopes. The visitor carries syntactic context as it walks the AST.
    /// </summary>
    internal sealed class ContextValidationVisitor : TreeVisitor, IDisposable
    {
        private readonly JSParser parser;
        /// <summary>
        /// Context is a struct, so copying it into a local saves a snapshot, and assigning that
        /// local back restores the outer flags exactly.
        /// </summary>
        private Context context;
        /// <summary>
        /// True while visiting the parameter list of a generator or async function, so that yield
        /// or await used as a parameter name is rejected there.
        /// </summary>
        private bool parameterYield;
        private bool parameterAwait;
        private readonly List<Violation> violations = new List<Violation>();
        /// <summary>
        /// Keys of errors the parser has already reported, recorded by ObserveError and used by
        /// Report to skip duplicates.
        /// </summary>
        private readonly HashSet<string> reported = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Keys of every violation this visitor found, consulted by PromoteDiagnostic.
        /// </summary>
        private readonly HashSet<string> requiredErrors = new HashSet<string>(StringComparer.Ordinal);

        public ContextValidationVisitor(JSParser parser)
        {
            this.parser = parser;
            context.Strict = parser.Settings.StrictMode;
            parser.ContextValidator = this;
            parser.CompilerError += ObserveError;
        }

        private void ObserveError(object sender, ContextErrorEventArgs args)
        {
            // Only diagnostics already flagged as errors are recorded, so a warning at the same
            // place does not suppress a violation.
            var error = args.Error;
            if (error.IsError)
            {
                reported.Add(Key(error.ErrorNumber, error.File, error.StartLine, error.StartColumn));
            }
        }

        private static string Key(int error, string file, int startLine, int startColumn)
        {
            return string.Join("|", error, file, startLine, startColumn);
        }

        private void Error(SourceContext source, JSError error = JSError.SyntaxError)
        {
            if (source != null)
            {
                violations.Add(new Violation { Context = source.Clone(), Error = error });
                // The column is shifted by one here and in Report alike, and the two must stay in
                // step for the key sets to match.
                requiredErrors.Add(Key((int)error, source.Document.FileContext, source.StartLineNumber, source.StartColumn + 1));
            }
        }

        /// <summary>
        /// Marks a parser diagnostic as an error when its number and position match a violation
        /// this visitor recorded.
        /// </summary>
        public void PromoteDiagnostic(UglifyError error)
        {
            if (requiredErrors.Contains(Key(error.ErrorNumber, error.File, error.StartLine, error.StartColumn)))
            {
                error.IsError = true;
            }
        }

        public void Validate(BlockStatement tree, ActivationObject scope)
        {
            if (tree != null)
            {
                tree.Accept(this);
            }
            // Declaration checks run on the scope tree separately from the walk, so they happen
            // even when tree is null.
            ValidateDeclarations(scope);
        }

        public void Report()
        {
            // Skip violations that the parser has already reported as errors.
            foreach (var violation in violations)
            {
                var source = violation.Context;
                var key = Key((int)violation.Error, source.Document.FileContext, source.StartLineNumber, source.StartColumn + 1);
                if (!reported.Contains(key))
                {
                    source.HandleError(violation.Error, true);
                }
            }
        }

        public void Dispose()
        {
            parser.CompilerError -= ObserveError;
            parser.ContextValidator = null;
        }

        private static bool HasStrictDirective(BlockStatement body)
        {
            // Only the leading run of directives and important comments is examined, so a "use
            // strict" string after the first ordinary statement does not count.
            return body != null && body.TakeWhile(statement => statement is DirectivePrologue || statement is ImportantComment)
                .OfType<DirectivePrologue>().Any(directive => directive.UseStrict);
        }

        public override void Visit(BlockStatement node)
        {
            if (node == null)
            {
                return;
            }
            var outer = context;
            // The |= can only switch strict mode on, and restoring outer afterwards keeps a
            // directive's effect inside this block.
            context.Strict |= HasStrictDirective(node);
            base.Visit(node);
            context = outer;
        }

        public override void Visit(ModuleDeclaration node)
        {
            if (node == null)
            {
                return;
            }
            if (node.Body == null)
            {
                // A module declaration without a body only has its binding checked, in the current
                // context.
                node.Binding?.Accept(this);
                return;
            }
            var outer = context;
            // A fresh context rather than a copy: module code is strict and allows await, while
            // return, yield, new.target and super are off.
            context = new Context { Strict = true, Await = true };
            node.Body.Accept(this);
            context = outer;
        }

        public override void Visit(ClassNode node)
        {
            if (node == null)
            {
                return;
            }
            var outer = context;
            // Class bodies are strict, while the other flags stay as in the enclosing code.
            context.Strict = true;
            node.Binding?.Accept(this);
            node.Heritage?.Accept(this);
            node.Elements?.Accept(this);
            context = outer;
        }

        public override void Visit(ClassField node)
        {
            if (node == null)
            {
                return;
            }
            // The computed name is visited in the outer context, before the initializer's context
            // replaces it.
            node.ComputedName?.Accept(this);
            var outer = context;
            // A field initializer allows new.target and super property access, forbids arguments,
            // and permits no await, yield or return.
            context = new Context { Strict = true, NewTarget = true, SuperProperty = true, ForbidArguments = true };
            node.Initializer?.Accept(this);
            context = outer;
        }

        public override void Visit(FunctionObject node)
        {
            if (node == null)
            {
                return;
            }
            node.ComputedName?.Accept(this);
            var outer = context;
            var outerParameterYield = parameterYield;
            var outerParameterAwait = parameterAwait;
            bool arrow = node.FunctionType == FunctionType.ArrowFunction;
            bool staticBlock = node.FunctionType == FunctionType.StaticBlock;
            // The grandparent is taken as the class, and SuperCall is granted only to a
            // non-static, non-computed method named constructor in a class that has a heritage
            // clause. An arrow function instead inherits SuperCall, SuperProperty and, when
            // forbidden outside, the arguments ban.
            var classNode = node.Parent?.Parent as ClassNode;
            bool method = node.FunctionType == FunctionType.Method || node.FunctionType == FunctionType.Getter || node.FunctionType == FunctionType.Setter;
            bool strict = HasStrictDirective(node.Body);
            parameterYield = node.IsGenerator;
            parameterAwait = node.IsAsync;
            context = new Context {
                Strict = outer.Strict || strict || staticBlock,
                Return = !staticBlock,
                NewTarget = !arrow || outer.NewTarget,
                SuperCall = arrow ? outer.SuperCall : (classNode?.Heritage != null && !node.IsStatic && node.FunctionType == FunctionType.Method && node.ComputedName == null && (node.Binding?.Name == "constructor" || node.LiteralName?.Value as string == "constructor")),
                SuperProperty = arrow ? outer.SuperProperty : (method || staticBlock),
                ForbidArguments = staticBlock || (arrow && outer.ForbidArguments)
            };
            // A missing parameter list is treated as empty, which counts as simple.
            var parameters = node.ParameterDeclarations?.OfType<ParameterDeclaration>().ToArray() ?? new ParameterDeclaration[0];
            bool simple = parameters.All(parameter => !parameter.HasRest && parameter.Initializer == null && parameter.Binding is BindingIdentifier);
            // A "use strict" directive in the body of a function whose parameters use rest,
            // defaults or destructuring is reported at the body; only the function's own directive
            // counts, not inherited strictness.
            if (!simple && strict)
            {
                Error(node.Body.Context, JSError.SyntaxError);
            }
            // Names of methods and static blocks are not visited, so they skip the identifier
            // checks.
            if (!method && !staticBlock)
            {
                node.Binding?.Accept(this);
            }
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var binding in BindingsVisitor.Bindings(node.ParameterDeclarations))
            {
                // Duplicate parameter names are tolerated only in non-strict, non-arrow,
                // non-method functions whose parameters are all plain identifiers.
                if (!names.Add(binding.Name) && (context.Strict || !simple || arrow || method))
                {
                    Error(binding.Context, JSError.StrictModeDuplicateArgument);
                }
            }
            parameterYield = node.IsGenerator;
            parameterAwait = node.IsAsync;
            // Parameters are visited while context.Await and context.Yield are still false, so an
            // await or yield expression in a default value is rejected.
            node.ParameterDeclarations?.Accept(this);
            // The parameter flags apply only to the parameter list. They are cleared, and bindings
            // in the body are checked against the body's Await and Yield instead.
            parameterYield = false;
            parameterAwait = false;
            // Await and yield become usable only for the body, and never inside a static block.
            context.Await = node.IsAsync && !staticBlock;
            context.Yield = node.IsGenerator && !staticBlock;
            node.Body?.Accept(this);
            parameterYield = outerParameterYield;
            parameterAwait = outerParameterAwait;
            context = outer;
        }

        public override void Visit(BindingIdentifier node)
        {
            // Class field names may be reserved words or private names, so they must not be
            // treated like variable bindings.
            if (node == null || node.Parent is ClassField)
            {
                return;
            }
            // A keyword used as a binding name is reported once, and the eval and arguments check
            // is skipped.
            if (JSScanner.IsKeyword(node.Name, context.Strict) || ((parameterYield || context.Yield) && node.Name == "yield") || ((parameterAwait || context.Await) && node.Name == "await"))
            {
                Error(node.Context, JSError.KeywordUsedAsIdentifier);
                return;
            }
            if (context.Strict && (node.Name == "eval" || node.Name == "arguments"))
            {
                // A destructuring may have several variable declarations as ancestors, so
                // climb to the declaration that owns this particular binding.
                AstNode owner = node.Parent;
                // The climb stops at the nearest parameter, function, variable declaration or try
                // statement, which chooses the error. In strict code f(eval) gives
                // StrictParamName, catch (arguments) gives StrictCatchVariable, and var eval gives
                // StrictVarName.
                while (owner != null && !(owner is ParameterDeclaration) && !(owner is FunctionObject) && !(owner is VariableDeclaration) && !(owner is TryStatement))
                {
                    owner = owner.Parent;
                }
                Error(node.Context, owner is ParameterDeclaration p && p.Parent is TryStatement ? JSError.StrictCatchVariable : owner is ParameterDeclaration ? JSError.StrictParamName : owner is FunctionObject ? JSError.StrictFunctionName : owner is TryStatement ? JSError.StrictCatchVariable : JSError.StrictVarName);
            }
        }

        public override void Visit(LookupExpression node)
        {
            if (node == null)
            {
                return;
            }
            // Flags arguments read in field initializers and static blocks, and in arrow functions
            // nested in them.
            if (context.ForbidArguments && node.Name == "arguments")
            {
                Error(node.Context, JSError.SyntaxError);
            }
            // Super property access, as super.x or super[x], needs SuperProperty; a plain super
            // call is checked in the CallExpression visitor instead.
            if (node.Name == "super" && (node.Parent is MemberExpression || (node.Parent is CallExpression call && call.InBrackets)) && !context.SuperProperty)
            {
                Error(node.Context, JSError.SyntaxError);
            }
            // The words super and new are excluded because they appear as lookups in super and
            // new.target expressions.
            if (node.Name != "super" && node.Name != "new" && JSScanner.IsKeyword(node.Name, context.Strict))
            {
                Error(node.Context, JSError.KeywordUsedAsIdentifier);
            }
        }

        public override void Visit(MemberExpression node)
        {
            if (node?.Root is LookupExpression root && root.Name == "new" && node.Name == "target")
            {
                if (!context.NewTarget)
                {
                    Error(node.Context);
                }
                // Returning without visiting the children keeps the new lookup from being reported
                // as a keyword used as an identifier.
                return;
            }
            base.Visit(node);
        }

        public override void Visit(CallExpression node)
        {
            // A super(...) call needs SuperCall, which only derived constructors and arrows inside
            // them carry.
            if (node?.Function is LookupExpression lookup && lookup.Name == "super" && !node.InBrackets && !context.SuperCall)
            {
                Error(node.Context);
            }
            base.Visit(node);
        }

        public override void Visit(UnaryExpression node)
        {
            if (node != null && ((node.OperatorToken == JSToken.Await && !context.Await) || (node.OperatorToken == JSToken.Yield && !context.Yield)))
            {
                Error(node.Context);
            }
            base.Visit(node);
        }

        public override void Visit(ReturnStatement node)
        {
            if (node != null && !context.Return)
            {
                Error(node.Context, JSError.BadReturn);
            }
            base.Visit(node);
        }

        public override void Visit(ContinueStatement node)
        {
            if (node == null)
            {
                return;
            }
            AstNode current = node.Parent;
            // The search stops at the nearest function, so a loop outside the enclosing function
            // does not make continue valid.
            while (current != null && !(current is FunctionObject) && !(current is IterationStatement))
            {
                current = current.Parent;
            }
            if (!(current is IterationStatement))
            {
                Error(node.Context, JSError.BadContinue);
            }
        }

        public override void Visit(WithStatement node)
        {
            if (node != null && context.Strict)
            {
                Error(node.Context, JSError.StrictModeNoWith);
            }
            base.Visit(node);
        }

        public override void Visit(ForInStatement node)
        {
            if (node?.IsAwait == true && !context.Await)
            {
                Error(node.Context);
            }
            // Rejects an initializer on a var in a for-in head in strict code, such as for (var x
            // = 1 in o).
            if (node != null && context.Strict && (node.OperatorContext?.Is(JSToken.In) ?? false) && node.Variable is VarDeclaration declaration && declaration.Any(item => item.Initializer != null))
            {
                Error(node.Variable.Context);
            }
            base.Visit(node);
        }

        private void ValidateDeclarations(ActivationObject scope)
        {
            if (scope == null)
            {
                return;
            }
            // Maps each lexically declared name to its first declaration, and a later duplicate is
            // reported at its own position.
            var lexical = new Dictionary<string, INameDeclaration>(StringComparer.Ordinal);
            foreach (var declaration in scope.LexicallyDeclaredNames)
            {
                AstNode owner = declaration.Parent;
                while (owner != null && !(owner is ClassNode) && !(owner is VariableDeclaration) && !(owner is FunctionObject))
                {
                    owner = owner.Parent;
                }
                // Declarations under a class whose binding is not a plain identifier are not
                // checked.
                if (owner is ClassNode classNode && !(classNode.Binding is BindingIdentifier))
                {
                    continue;
                }
                // Function declarations directly in a function or global scope are left out,
                // unless the scope is a module or lexical scope.
                if (declaration is AstNode declarationNode && declarationNode.Parent is FunctionObject && !(scope is ModuleScope) && scope.ScopeType != ScopeType.Lexical)
                {
                    continue;
                }
                if (lexical.ContainsKey(declaration.Name))
                {
                    Error(declaration.Context, JSError.DuplicateLexicalDeclaration);
                }
                else
                {
                    lexical.Add(declaration.Name, declaration);
                }
            }
            foreach (var variable in scope.VarDeclaredNames)
            {
                // A var clashing with a lexical name, as in let a; var a;, is reported at the var.
                if (lexical.ContainsKey(variable.Name))
                {
                    if (scope is CatchScope catchScope && catchScope.CatchParameter?.Binding is BindingIdentifier identifier && variable.Name == identifier.Name)
                    {
                        // `catch (e) { var e; }` is valid; the variable merges with the
                        // catch binding instead of colliding with a lexical declaration.
                        continue;
                    }
                    Error(variable.Context, JSError.DuplicateLexicalDeclaration);
                }
            }
            // Child scopes are checked one by one, each against its own names only.
            foreach (var child in scope.ChildScopes)
            {
                ValidateDeclarations(child);
            }
        }

        private sealed class Violation
        {
            /// <summary>
            /// A cloned source context, kept so that Report can raise the error at this position
            /// later.
            /// </summary>
            public SourceContext Context;
            public JSError Error;
        }

        /// <summary>
        /// The syntactic permissions in force at the current node; a field left false means the
        /// construct is not allowed there.
        /// </summary>
        private struct Context
        {
            public bool Strict;
            public bool Await;
            public bool Yield;
            public bool Return;
            public bool NewTarget;
            public bool SuperCall;
            public bool SuperProperty;
            public bool ForbidArguments;
        }
    }
}
