/*
 * Query operator type that adds no members to QueryOperator.
 */
using System.Windows.Controls;

namespace AeccSHPImportExportApp.Query
{
    public class QueryFunctions : QueryOperator
    {

    }
}
