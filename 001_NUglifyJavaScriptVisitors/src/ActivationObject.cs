using System.Collections.Generic;
using NUglify.JavaScript.Syntax;

namespace NUglify.JavaScript
{
    public enum ScopeType
    {
        Global,
        Function,
        Module,
        Lexical
    }

    /// <summary>
    /// A declared name: the node that declares it, such as a BindingIdentifier.
    /// </summary>
    public interface INameDeclaration
    {
        string Name { get; }

        SourceContext Context { get; }

        AstNode Parent { get; }
    }

    /// <summary>
    /// A scope and its declared names, each list in declaration order. A new scope becomes a child
    /// of its parent.
    /// </summary>
    public class ActivationObject
    {
        public ActivationObject(ActivationObject parent, ScopeType scopeType)
        {
            ScopeType = scopeType;
            parent?.ChildScopes.Add(this);
        }

        public ScopeType ScopeType { get; }

        public IList<ActivationObject> ChildScopes { get; } = new List<ActivationObject>();

        public IList<INameDeclaration> LexicallyDeclaredNames { get; } = new List<INameDeclaration>();

        public IList<INameDeclaration> VarDeclaredNames { get; } = new List<INameDeclaration>();
    }

    public class ModuleScope : ActivationObject
    {
        public ModuleScope(ActivationObject parent)
            : base(parent, ScopeType.Module)
        {
        }
    }

    /// <summary>
    /// The block of a catch clause, which also declares the clause's parameter.
    /// </summary>
    public class CatchScope : ActivationObject
    {
        public CatchScope(ActivationObject parent, ParameterDeclaration catchParameter)
            : base(parent, ScopeType.Lexical)
        {
            CatchParameter = catchParameter;
        }

        public ParameterDeclaration CatchParameter { get; }
    }
}
