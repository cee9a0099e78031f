namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// One part of an order-by text: the field and whether it sorts descending.
    /// </summary>
    public class OrderClause<TField, TDescending>
    {
        public OrderClause(TField field, TDescending descending)
        {
            Field = field;
            Descending = descending;
        }

        public TField Field { get; }
        public TDescending Descending { get; }
    }
}
