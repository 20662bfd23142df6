/*
 * Expands a value of the form ${name} by asking each variable provider in turn and returning the
 * first non-null answer. Any other value, and any name that no provider knows, is returned
 * unchanged.
 */
namespace Sysato.Module.Sys.Api
{
    using System.Collections.Generic;
    using System;
    using Sysato;
    using Moonlit.DependencyInjection;
    using Moonlit.Utility;

    public class SystemVariableComplexProvider : IScopedDependency
    {
        private readonly IEnumerable<ISystemVariableProvider> _variableProviders;

        public SystemVariableComplexProvider(IEnumerable<ISystemVariableProvider> variableProviders)
        {
            _variableProviders = variableProviders;
        }

        public string Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }

            if (!s.StartsWith("${") || !s.EndsWith("}"))
            {
                return s;
            }

            // Removes "${" and "}", so "${site.name}" gives "site.name" and "${}" gives an empty
            // name.
            var arg = s.Substring(2, s.Length - 3);
            // The first provider in the injected sequence wins when several know the same name.
            foreach (var variableProvider in _variableProviders)
            {
                var result = variableProvider.Parse(arg);
                if (result != null)
                {
                    return result;
                }
            }

            return s;
        }
    }
}
