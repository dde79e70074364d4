/*
 * Resolves result providers by key. Only "CName" is registered, and it maps to the class name
 * picker; unknown keys give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviDex.Base;

namespace GalviDex.Platform.Search
{
    public class SearchValueProviderLocator<T> : IWTXResultProviderLocator<T>
    {
        private readonly Dictionary<string, Func<IWTXResultProvider<T>>> AvailableProviders =
            new Dictionary<string, Func<IWTXResultProvider<T>>>
            {
                { "CName", () => (IWTXResultProvider<T>) new ClassNameValueProvider() }
            };
        
        public List<string> GetSupportedProviderKeys() =>
            AvailableProviders.Keys.ToList();
        
        public IWTXResultProvider<T> GetWtxResultProvider(string providerKey)
        {
            // Each lookup runs the factory, so every call creates a new provider; a null key makes
            // TryGetValue throw ArgumentNullException.
            if (AvailableProviders.TryGetValue(providerKey, out var providerFunc)) { return providerFunc(); }

            return null;
        }
    }
}
