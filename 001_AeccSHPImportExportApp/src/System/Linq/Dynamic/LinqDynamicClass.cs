/*
 * Supports dynamically built LINQ types: a base class whose ToString prints every public instance
 * property, and a small holder that pairs a sort key expression with a direction.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

#pragma warning disable CS0693
#pragma warning disable S125

namespace System.Linq.Dynamic
{
    #region Dynamic Class


    public abstract class DynamicClass
    {
        /// <summary>
        /// For a subclass with properties Name and Length this yields text like {Name=Pipe,
        /// Length=12}. A null property value prints as nothing after the equals sign.
        /// </summary>
        public override string ToString()
        {
            PropertyInfo[] props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0; i < props.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(props[i].Name);
                sb.Append("=");
                sb.Append(props[i].GetValue(this, null));
            }
            sb.Append("}");
            return sb.ToString();
        }
    }

    #endregion

    #region Dynamic Ordering

    /// <summary>
    /// Selector is the expression that yields the sort key. Ascending false means descending order.
    /// </summary>
    class DynamicOrdering
    {
        public Expression Selector;
        public bool Ascending;
    }

    #endregion
}
