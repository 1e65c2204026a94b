/*
 * Parses a token-table string into tokens, records a mask for each modifier token, and groups the
 * tokens for display. Set takes a lock on the token list, resets, and tokenizes, returning false
 * after another reset if tokenizing fails. The tokens are then bucketed by the low byte of their
 * first character. Tokens named by AxisParametersLayout parameters are moved into that layout's
 * groups, and the leftovers go into "other". TokenGroups exposes the internal dictionary through a
 * cached read-only view, and Reset empties all three collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.MotionPerfect
{
    public class TokenTable : ITokenTable
    {
        private List<TokenBase_t> _tokens = new List<TokenBase_t>();
        private Dictionary<string, uint> _modifiers = new Dictionary<string,uint>();
        private Dictionary<string, IEnumerable<TokenBase_t>> _tokenGroupsInternal = new Dictionary<string, IEnumerable<TokenBase_t>>();

        private ReadOnlyDictionary<string, IEnumerable<TokenBase_t>> _tokenGroups;


        #region ITokenTable Members

        public IEnumerable<TokenBase_t> Tokens
        {
            get
            {
                return _tokens;
            }
        }

        /// <summary>
        /// A modifier recorded by Set takes precedence, so a parsed "AXIS" overrides the default of
        /// 1. Otherwise null and "" give 0, "AXIS", "PROC", "SLOT" and "PORT" give 1, 2, 4 and 8,
        /// and "Any" or any unknown name gives uint.MaxValue.
        /// </summary>
        public uint GetModifierMask(string modifierName)
        {
            // The null test comes first because Dictionary.ContainsKey throws on a null key.
            if (modifierName != null && _modifiers.ContainsKey(modifierName))
                return _modifiers[modifierName];

            // If not found, return default values
            switch (modifierName)
            {
                case null:
                case "": return 0;
                case "Any": return uint.MaxValue;
                case "AXIS": return 1;
                case "PROC": return 2;
                case "SLOT": return 4;
                case "PORT": return 8;

                default:
                    return uint.MaxValue;
            }
        }

        public ReadOnlyDictionary<string, IEnumerable<TokenBase_t>> TokenGroups
        {
            get
            {
                // The view wraps the same dictionary, so later changes from Set or Reset show
                // through without rebuilding it.
                if (_tokenGroups == null)
                    _tokenGroups = new ReadOnlyDictionary<string, IEnumerable<TokenBase_t>>(_tokenGroupsInternal);

                return _tokenGroups;
            }
        }

        private Dictionary<string, uint> Modifiers
        {
            get
            {
                return _modifiers;
            }
        }

        #endregion

        ~TokenTable()
        {
            Reset();
        }

        public bool Set(string tokenTable)
        {
            // Reset also locks _tokens. Monitor locks are re-entrant, so calling it while already
            // holding the lock does not block.
            lock (_tokens)
            {
                Reset();

                SimpleCommunicationsContext context = new SimpleCommunicationsContext();
                // Tokenize fills _tokens in place. The Reset on failure discards any partial
                // result.
                if (!Tokenize(tokenTable, _tokens, context))
                {
                    Reset();
                    return false;
                }

                // Create a list of lists, with a list element for each letter
                List<TokenBase_t>[] asciiGroups = new List<TokenBase_t>[256];
                foreach (TokenBase_t token in Tokens)
                {
                    TokenModifier_t tm = token as TokenModifier_t;
                    if (tm != null)
                        _modifiers.Add(tm._name, tm._modifierSet);

                    byte key = (byte)token._name[0];
                    if (asciiGroups[key] == null)
                        asciiGroups[key] = new List<TokenBase_t>();
                    asciiGroups[key].Add(token);
                }

                // Now group the tokens into a dictionary of lists, according to the MACRO items listed in AxisParametersLayout.
                // Controller.xml contains all of the tokens.
                Dictionary<string, List<TokenBase_t>> tokenGroups = new Dictionary<string, List<TokenBase_t>>();
                foreach (AxisParametersLayout.Group grp in AxisParametersLayout.Instance.Groups)
                {
                    List<TokenBase_t> singleGroup = null;

                    foreach (AxisParametersLayout.Param p in grp.Params)
                    {
                        byte key = (byte)p.Name[0];
                        if (asciiGroups[key] != null)
                        {
                            List<TokenBase_t> tokenLetterGroup = asciiGroups[key];
                            // Ordinal comparison within the bucket of the parameter's first
                            // character, taking the first match.
                            TokenBase_t token = tokenLetterGroup.FirstOrDefault(m => string.CompareOrdinal(m._name, p.Name) == 0);
                            if (token != null)
                            {
                                // A group is created only when at least one of its parameters
                                // matches a token, so layout groups with no tokens never appear.
                                // TryGetValue reuses a group if two layout groups share a name.
                                if (singleGroup == null)
                                {
                                    // create group on-demand
                                    if (!tokenGroups.TryGetValue(grp.Name, out singleGroup))
                                    {
                                        singleGroup = new List<TokenBase_t>();
                                        tokenGroups[grp.Name] = singleGroup;
                                    }
                                }

                                singleGroup.Add(token);

                                // And... remove the token from asciiGroups
                                asciiGroups[key].Remove(token);
                            }
                        }
                    }
                }

                // "other" exists only if tokens are left over. They are ordered by bucket byte and
                // keep their original order within each bucket.
                List<TokenBase_t> otherGroup = null;
                foreach (var value in asciiGroups)
                {
                    if (value == null || value.Count == 0)
                        continue;

                    if (otherGroup == null)
                    {
                        otherGroup = new List<TokenBase_t>();
                        tokenGroups["other"] = otherGroup;
                    }

                    otherGroup.AddRange(value);
                }

                _tokenGroupsInternal.Clear();
                foreach (KeyValuePair<string, List<TokenBase_t>> entry in tokenGroups)
                    _tokenGroupsInternal.Add(entry.Key, entry.Value);

                // The cached view is replaced with a fresh wrapper over the rebuilt dictionary.
                _tokenGroups = new ReadOnlyDictionary<string, IEnumerable<TokenBase_t>>(_tokenGroupsInternal);

                return true;
            }
        }

        /// <summary>
        /// _tokenGroups is not cleared, so an existing view now shows an empty dictionary.
        /// </summary>
        public void Reset()
        {
            lock (_tokens)
            {
                _tokens.Clear();
                _modifiers.Clear();
                _tokenGroupsInternal.Clear();
            }
        }
    }
}
