/*
 * Holds the name prefix for input named ranges.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public class InputConstant
    {
        public InputConstant()
        {
        }
        
        public static readonly string INPUT_PREFIX = "DR_INPUT_";
    }
}
