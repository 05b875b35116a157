/*
 * Hands out a single shared FunctionsDataProcessingV2, created on first request; the addinManager
 * passed on any later call is ignored.
 */
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Functions
{
    public class FunctionsDataProcessingProvider
    {
        private static FunctionsDataProcessingV2 _handlerV2;

        private static FunctionsDataProcessingV2 GetHandlerV2(IAddinManager addinManager)
        {
            return _handlerV2 ?? (_handlerV2 = new FunctionsDataProcessingV2(addinManager));
        }

        public static IFunctionsDataProcessing GetFunctionsDataProcessing(IAddinManager addinManager)
        {
            return GetHandlerV2(addinManager);
        }
    }
}
