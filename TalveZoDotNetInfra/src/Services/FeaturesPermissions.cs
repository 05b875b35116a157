/*
 * Parses the current request's "features" query parameter once, as a JSON string array, and
 * answers membership checks against that list.
 */
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Json;
using Microsoft.AspNetCore.Http;
using Talvezo.DotNet.Utils;
using TalveZo.DotNet.Infra.Abstracts;

namespace TalveZo.Dotnet.Infra.Services
{
    public class FeaturesPermissions : IFeaturesPermissions
    {
        private readonly List<string> _featuresList;
        public FeaturesPermissions(IHttpContextAccessor httpContextAccessor)
        {
            // With no current request the list stays null, and a parse failure is logged and also
            // leaves it null, so HasFeature then returns false for every name.
            try
            {
                var features = httpContextAccessor.HttpContext?.Request.Query["features"].ToString();
                if (features != null)
                {
                    _featuresList = JsonUtils.Deserialize<List<string>>(features);
                }
            }catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "FeaturesPermissions");
            }
        }

        public bool HasFeature(string featureName)
        {
            return _featuresList?.Contains(featureName) ?? false;
        }
    }
}
