/*
 * Holds the dollar sign that marks the absolute column or row part of a cell address.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public static class CellAddressConstants
    {
        public static readonly string AnchorSign = "$";
    }
}
