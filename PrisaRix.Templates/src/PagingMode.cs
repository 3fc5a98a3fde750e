/*
 * Paging modes, with Continuous at value 0 and SplitPages at 1.
 */
namespace PrisaRix.Templates;
public enum PagingMode
{
    Continuous,
    SplitPages
} 
