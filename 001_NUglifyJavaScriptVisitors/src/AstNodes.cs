using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUglify.JavaScript.Visitors;

namespace NUglify.JavaScript.Syntax
{
    /// <summary>
    /// A node of the syntax tree. Putting a node into another makes the other its parent.
    /// </summary>
    public abstract class AstNode
    {
        public AstNode Parent { get; private set; }

        public SourceContext Context { get; set; }

        public abstract void Accept(TreeVisitor visitor);

        /// <summary>
        /// The nodes that this one holds, in source order; a missing part is null.
        /// </summary>
        internal virtual IEnumerable<AstNode> Children => Enumerable.Empty<AstNode>();

        protected T Adopt<T>(T child) where T : AstNode
        {
            if (child != null)
            {
                child.Parent = this;
            }
            return child;
        }
    }

    public abstract class NodeList<T> : AstNode, IEnumerable<T> where T : AstNode
    {
        private readonly List<T> nodes = new List<T>();

        protected NodeList(SourceContext context)
        {
            Context = context;
        }

        public void Add(T node)
        {
            nodes.Add(Adopt(node));
        }

        public IEnumerator<T> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override IEnumerable<AstNode> Children => nodes;
    }

    /// <summary>
    /// A list such as parameters, arguments or class elements; also a destructuring pattern of
    /// bindings.
    /// </summary>
    public sealed class AstNodeList : NodeList<AstNode>
    {
        public AstNodeList(SourceContext context = null)
            : base(context)
        {
        }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A program, a function body or a braced block.
    /// </summary>
    public sealed class BlockStatement : NodeList<AstNode>
    {
        public BlockStatement(SourceContext context = null)
            : base(context)
        {
        }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A var, let or const statement.
    /// </summary>
    public sealed class VarDeclaration : NodeList<VariableDeclaration>
    {
        public VarDeclaration(SourceContext context = null)
            : base(context)
        {
        }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class VariableDeclaration : AstNode
    {
        public AstNode Binding { get; init => field = Adopt(value); }

        public AstNode Initializer { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { Binding, Initializer };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A string-literal statement in the leading run of a program or a function body.
    /// </summary>
    public sealed class DirectivePrologue : AstNode
    {
        public string Value { get; init; }

        public bool UseStrict => Value == "use strict";

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A /*! ... */ comment, kept in the tree.
    /// </summary>
    public sealed class ImportantComment : AstNode
    {
        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class LiteralExpression : AstNode
    {
        public object Value { get; init; }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A name that a declaration, a parameter, a function or a class binds.
    /// </summary>
    public sealed class BindingIdentifier : AstNode, INameDeclaration
    {
        public string Name { get; init; }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A name that is read; super and new in super.x and new.target are lookups too.
    /// </summary>
    public sealed class LookupExpression : AstNode
    {
        public string Name { get; init; }

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// Root.Name
    /// </summary>
    public sealed class MemberExpression : AstNode
    {
        public AstNode Root { get; init => field = Adopt(value); }

        public string Name { get; init; }

        internal override IEnumerable<AstNode> Children => new[] { Root };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// Function(Arguments), or Function[Arguments] when InBrackets.
    /// </summary>
    public sealed class CallExpression : AstNode
    {
        public AstNode Function { get; init => field = Adopt(value); }

        public AstNodeList Arguments { get; init => field = Adopt(value); }

        public bool InBrackets { get; init; }

        internal override IEnumerable<AstNode> Children => new AstNode[] { Function, Arguments };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class UnaryExpression : AstNode
    {
        public JSToken OperatorToken { get; init; }

        public AstNode Operand { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { Operand };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class ReturnStatement : AstNode
    {
        public AstNode Operand { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { Operand };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class ContinueStatement : AstNode
    {
        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A loop; the for-in and for-of loops are ForInStatements.
    /// </summary>
    public class IterationStatement : AstNode
    {
        public AstNode Body { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { Body };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// for (Variable in Collection) Body, or of, as OperatorContext tells; IsAwait for a for await.
    /// </summary>
    public sealed class ForInStatement : IterationStatement
    {
        public AstNode Variable { get; init => field = Adopt(value); }

        public AstNode Collection { get; init => field = Adopt(value); }

        public SourceContext OperatorContext { get; init; }

        public bool IsAwait { get; init; }

        internal override IEnumerable<AstNode> Children => new[] { Variable, Collection, Body };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class WithStatement : AstNode
    {
        public AstNode WithObject { get; init => field = Adopt(value); }

        public AstNode Body { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { WithObject, Body };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class TryStatement : AstNode
    {
        public BlockStatement TryBlock { get; init => field = Adopt(value); }

        public ParameterDeclaration CatchParameter { get; init => field = Adopt(value); }

        public BlockStatement CatchBlock { get; init => field = Adopt(value); }

        public BlockStatement FinallyBlock { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new AstNode[] { TryBlock, CatchParameter, CatchBlock, FinallyBlock };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A parameter of a function, or the parameter of a catch clause: a name or a pattern, with a
    /// default value or a rest marker.
    /// </summary>
    public sealed class ParameterDeclaration : AstNode
    {
        public AstNode Binding { get; init => field = Adopt(value); }

        public AstNode Initializer { get; init => field = Adopt(value); }

        public bool HasRest { get; init; }

        internal override IEnumerable<AstNode> Children => new[] { Binding, Initializer };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public enum FunctionType
    {
        Declaration,
        Expression,
        ArrowFunction,
        Method,
        Getter,
        Setter,
        StaticBlock
    }

    /// <summary>
    /// A function, an arrow function, a method or a static block. A method's name is its Binding,
    /// its LiteralName or its ComputedName.
    /// </summary>
    public sealed class FunctionObject : AstNode
    {
        public FunctionType FunctionType { get; init; }

        public AstNode ComputedName { get; init => field = Adopt(value); }

        public LiteralExpression LiteralName { get; init => field = Adopt(value); }

        public BindingIdentifier Binding { get; init => field = Adopt(value); }

        public AstNodeList ParameterDeclarations { get; init => field = Adopt(value); }

        public BlockStatement Body { get; init => field = Adopt(value); }

        public bool IsAsync { get; init; }

        public bool IsGenerator { get; init; }

        public bool IsStatic { get; init; }

        internal override IEnumerable<AstNode> Children => new AstNode[] { ComputedName, LiteralName, Binding, ParameterDeclarations, Body };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A class; its methods and fields are in Elements.
    /// </summary>
    public sealed class ClassNode : AstNode
    {
        public AstNode Binding { get; init => field = Adopt(value); }

        public AstNode Heritage { get; init => field = Adopt(value); }

        public AstNodeList Elements { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { Binding, Heritage, Elements };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    public sealed class ClassField : AstNode
    {
        public AstNode ComputedName { get; init => field = Adopt(value); }

        public BindingIdentifier Binding { get; init => field = Adopt(value); }

        public AstNode Initializer { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new[] { ComputedName, Binding, Initializer };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }

    /// <summary>
    /// A module's body, or an import or export declaration with its Binding alone.
    /// </summary>
    public sealed class ModuleDeclaration : AstNode
    {
        public BlockStatement Body { get; init => field = Adopt(value); }

        public AstNode Binding { get; init => field = Adopt(value); }

        internal override IEnumerable<AstNode> Children => new AstNode[] { Body, Binding };

        public override void Accept(TreeVisitor visitor) => visitor.Visit(this);
    }
}
