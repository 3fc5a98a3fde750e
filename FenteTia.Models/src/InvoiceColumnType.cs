/*
 * Data type of an invoice column, from plain text to tree relations.
 */
using System.Text.Json.Serialization;

namespace FenteTia.Models
{
    public enum InvoiceColumnType
    {
        Text,
        Int,
        Decimal,
        Money,
        Bool,
        Date,
        Relation,
        TreeRelation
    }
}
