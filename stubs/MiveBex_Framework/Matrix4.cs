// Stand-in for the maker's MiveBex_Framework: only the storage that DistributionViewer fills.
namespace MiveBex_Framework.Math
{
    /// <summary>
    /// A 4x4 matrix held column by column: entries 0-3 are the first column.
    /// </summary>
    public unsafe struct Matrix4
    {
        public fixed float matrix[16];
    }
}
