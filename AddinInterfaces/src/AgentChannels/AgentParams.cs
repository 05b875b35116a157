using System;
using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// All readers treat a whitespace-only value the same as a missing key, so a param of "  "
    /// counts as absent everywhere.
    /// </summary>
    public static class AgentParams
    {
        /// <summary>Gets a required string param; throws <see cref="AgentRequiredParamException"/> if missing or empty.</summary>
        public static string Required(ICallContext context, string key)
        {
            // A call with no agent context throws rather than returning a default, so a required
            // param can never come back empty.
            if (context?.Agent?.Params == null)
            {
                throw new AgentRequiredParamException(key, "agent invocation context is missing");
            }

            if (!context.Agent.Params.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
            {
                throw new AgentRequiredParamException(key);
            }

            return value;
        }

        /// <summary>Gets a required integer param; throws <see cref="AgentRequiredParamException"/> if missing, empty, or not an integer.</summary>
        public static int RequiredInt(ICallContext context, string key)
        {
            var raw = Required(context, key);
            // Uses the current culture and rejects anything outside the int range, so "3000000000"
            // throws instead of wrapping.
            if (!int.TryParse(raw, out var parsed))
            {
                throw new AgentRequiredParamException(key, $"expected integer, got '{raw}'");
            }

            return parsed;
        }

        /// <summary>Gets a required boolean param; throws <see cref="AgentRequiredParamException"/> if missing, empty, or not a boolean.</summary>
        public static bool RequiredBool(ICallContext context, string key)
        {
            var raw = Required(context, key);
            // bool.TryParse ignores case and surrounding whitespace, so "True" passes but "1" and
            // "yes" throw.
            if (!bool.TryParse(raw, out var parsed))
            {
                throw new AgentRequiredParamException(key, $"expected bool, got '{raw}'");
            }

            return parsed;
        }

        /// <summary>
        /// Gets an optional boolean param: <paramref name="fallback"/> when absent or empty; the parsed value otherwise.
        /// Throws <see cref="AgentRequiredParamException"/> naming the key when the value is present but not a boolean.
        /// </summary>
        public static bool OptionalBool(ICallContext context, string key, bool fallback)
        {
            // TryGet already drops whitespace-only values, so only text that is present but not a
            // boolean reaches the throw.
            if (!TryGet(context, key, out var raw))
            {
                return fallback;
            }

            if (!bool.TryParse(raw, out var parsed))
            {
                throw new AgentRequiredParamException(key, $"expected bool (true/false), got '{raw}'");
            }

            return parsed;
        }

        /// <summary>
        /// Parses a comma-separated list of positive field ids (e.g. "98" or "98,99"), de-duped, in
        /// first-seen order. When <paramref name="required"/> is false a missing/empty value returns an empty
        /// list; when true, a missing/empty value — or a malformed/non-positive entry — throws
        /// <see cref="AgentRequiredParamException"/> naming the key.
        /// </summary>
        public static List<int> IdList(ICallContext context, string key, bool required)
        {
            // When required, Required throws before this point; when optional, a missing key
            // returns null and gives an empty list.
            var raw = required ? Required(context, key) : Optional(context, key);
            if (string.IsNullOrWhiteSpace(raw))
            {
                return new List<int>();
            }

            var ids = new List<int>();
            foreach (var token in raw.Split(','))
            {
                // Empty tokens are skipped, so "98,,99" and "98," both parse; only a non-numeric
                // or non-positive token throws.
                var trimmed = token?.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }

                if (!int.TryParse(trimmed, out var parsed) || parsed <= 0)
                {
                    throw new AgentRequiredParamException(key, $"expected a comma-separated list of positive field ids, got '{trimmed}'");
                }

                // List.Contains keeps first-seen order, so "99,98,99" gives [99, 98].
                if (!ids.Contains(parsed))
                {
                    ids.Add(parsed);
                }
            }

            // The string can be non-blank and still yield no ids, as with ",,"; a required list
            // must still hold at least one.
            if (required && ids.Count == 0)
            {
                throw new AgentRequiredParamException(key, "at least one field id is required");
            }

            return ids;
        }

        /// <summary>Gets an optional integer param; returns <paramref name="fallback"/> if missing, empty, or not an integer.</summary>
        public static int OptionalInt(ICallContext context, string key, int fallback)
        {
            var raw = Optional(context, key);
            // Unlike OptionalBool, a malformed value falls back silently here instead of throwing.
            return raw != null && int.TryParse(raw, out var parsed) ? parsed : fallback;
        }

        /// <summary>Gets an optional string param; returns <paramref name="fallback"/> if missing or empty.</summary>
        public static string Optional(ICallContext context, string key, string fallback = null)
        {
            if (context?.Agent?.Params == null)
            {
                return fallback;
            }

            return context.Agent.Params.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value)
                ? value
                : fallback;
        }

        /// <summary>Tries to get an optional param value without throwing.</summary>
        public static bool TryGet(ICallContext context, string key, out string value)
        {
            value = null;
            if (context?.Agent?.Params == null)
            {
                return false;
            }

            // The out value can hold a whitespace string even when this returns false, so callers
            // must check the return value.
            return context.Agent.Params.TryGetValue(key, out value) && !string.IsNullOrWhiteSpace(value);
        }
    }
}
