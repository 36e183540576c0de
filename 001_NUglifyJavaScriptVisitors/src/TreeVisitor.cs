/*
 * Walks trees by double dispatch: each node's Accept calls the Visit overload for its own type,
 * and by default that overload walks the node's Children. A subclass therefore overrides only the
 * nodes it cares about and still gets the rest walked. BindingsVisitor builds on this by
 * overriding three overloads. It records identifiers, follows only a parameter's Binding, and
 * stops at functions, so that it yields just the names one parameter list or pattern declares.
 */
using System.Collections.Generic;
using NUglify.JavaScript.Syntax;

namespace NUglify.JavaScript.Visitors
{
    /// <summary>
    /// Walks a tree: by default each Visit visits the node's children in source order, and does
    /// nothing for null.
    /// </summary>
    public class TreeVisitor
    {
        /// <summary>
        /// For list nodes the children are their items. Fixed-shape nodes return arrays that hold
        /// null for each missing part, such as an absent Initializer.
        /// </summary>
        public virtual void Visit(AstNodeList node) => VisitChildren(node);

        public virtual void Visit(BlockStatement node) => VisitChildren(node);

        public virtual void Visit(VarDeclaration node) => VisitChildren(node);

        public virtual void Visit(VariableDeclaration node) => VisitChildren(node);

        public virtual void Visit(DirectivePrologue node) => VisitChildren(node);

        public virtual void Visit(ImportantComment node) => VisitChildren(node);

        public virtual void Visit(LiteralExpression node) => VisitChildren(node);

        public virtual void Visit(BindingIdentifier node) => VisitChildren(node);

        public virtual void Visit(LookupExpression node) => VisitChildren(node);

        public virtual void Visit(MemberExpression node) => VisitChildren(node);

        public virtual void Visit(CallExpression node) => VisitChildren(node);

        public virtual void Visit(UnaryExpression node) => VisitChildren(node);

        public virtual void Visit(ReturnStatement node) => VisitChildren(node);

        public virtual void Visit(ContinueStatement node) => VisitChildren(node);

        public virtual void Visit(IterationStatement node) => VisitChildren(node);

        public virtual void Visit(ForInStatement node) => VisitChildren(node);

        public virtual void Visit(WithStatement node) => VisitChildren(node);

        public virtual void Visit(TryStatement node) => VisitChildren(node);

        public virtual void Visit(ParameterDeclaration node) => VisitChildren(node);

        public virtual void Visit(FunctionObject node) => VisitChildren(node);

        public virtual void Visit(ClassNode node) => VisitChildren(node);

        public virtual void Visit(ClassField node) => VisitChildren(node);

        public virtual void Visit(ModuleDeclaration node) => VisitChildren(node);

        private void VisitChildren(AstNode node)
        {
            // This guard lets any Visit overload be called with null and do nothing.
            if (node == null)
            {
                return;
            }
            foreach (var child in node.Children)
            {
                // The null-conditional call skips the null slots that fixed-shape Children arrays
                // contain.
                child?.Accept(this);
            }
        }
    }

    /// <summary>
    /// Collects the names that a parameter list or a pattern declares, leaving out those in default
    /// values and in nested functions.
    /// </summary>
    public sealed class BindingsVisitor : TreeVisitor
    {
        private readonly List<BindingIdentifier> bindings = new List<BindingIdentifier>();

        /// <summary>
        /// Each call uses a fresh visitor, so results are never shared between calls; a null node
        /// gives an empty list. For example, a parameter list (a, b = c) yields a and b in source
        /// order, but not c, which is a lookup inside a default value.
        /// </summary>
        public static IReadOnlyList<BindingIdentifier> Bindings(AstNode node)
        {
            var visitor = new BindingsVisitor();
            node?.Accept(visitor);
            // The visitor's own list is returned through a read-only interface, with no copy made.
            return visitor.bindings;
        }

        public override void Visit(BindingIdentifier node)
        {
            if (node != null)
            {
                // Children are not walked, because an identifier holds no nodes.
                bindings.Add(node);
            }
        }

        public override void Visit(ParameterDeclaration node)
        {
            // Only Binding is visited, so names inside the default value are skipped; HasRest
            // makes no difference.
            node?.Binding?.Accept(this);
        }

        /// <summary>
        /// Left empty so that a nested function's name, parameters and body contribute nothing;
        /// this also drops a method's Binding.
        /// </summary>
        public override void Visit(FunctionObject node)
        {
        }
    }
}
