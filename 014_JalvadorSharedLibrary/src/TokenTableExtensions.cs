/*
 * Looks up tokens of a given type in an ITokenTable's Tokens collection, locking that collection
 * while it is read. FilterTokens copies matches into a list under the lock, and FindToken takes
 * the first of that list. HasToken and IsSystemVariable build on FindToken and compare token names
 * against the uppercased input. A null Tokens collection gives null or false instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.SharedLibrary {
	public static class TokenTableExtensions {
		public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, string modifierName, out bool isWritable, out bool isDisabled) {
			// Turns modifierName into a bit mask through the table, then uses the mask overload.
			return IsSystemVariable(tokenTable, strName, tokenTable.GetModifierMask(modifierName), out isWritable, out isDisabled);
		}

		public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, uint modifierMask, out bool isWritable, out bool isDisabled) {
			var pp = tokenTable.Tokens;
			// Both outputs are set before any return, so a caller reading them after a false
			// result sees false.
			isWritable = isDisabled = false;
			if (pp == null)
				return false;
			lock (pp) {
				// A mask of 0 matches only tokens with no modifiers; otherwise any shared bit
				// matches. For example, mask 0x2 matches modifier set 0x6 (0x6 & 0x2 = 0x2) but
				// not set 0.
				var tok = tokenTable.FindToken<TokenSystemVariable_t>(t => t._name == strName.ToUpper() && (modifierMask == 0 ? t._modifierSet == 0 : (t._modifierSet & modifierMask) != 0));
				if (tok == null)
					return false;
				isWritable = tok._isWritable;
				isDisabled = tok._isDisabled;
				return true;
			}
		}

		public static bool HasToken<TRes>(this ITokenTable tokenTable, string tokenName) where TRes : TokenBase_t {
			// Only the input is uppercased, so a stored name must already be uppercase to match.
			TRes token = tokenTable.FindToken<TRes>(t => t._name == tokenName.ToUpper());
			return token != null;
		}

		/// <summary>
		/// Searches for a token.
		/// </summary>
		/// <typeparam name="TRes">Token type.</typeparam>
		/// <param name="tokenTable">This token table.</param>
		/// <param name="filter">Predicate to filter with.</param>
		/// <returns>Found token or null.</returns>
		public static TRes FindToken<TRes>(this ITokenTable tokenTable, Func<TRes, bool> filter) where TRes : TokenBase_t {
			var tokens = tokenTable.FilterTokens(filter);
			// Null means the table has no Tokens; an empty list means no match, and both end as
			// null.
			return tokens == null ? null : tokens.FirstOrDefault();
		}
		public static IEnumerable<TRes> FilterTokens<TRes>(this ITokenTable tokenTable, Func<TRes, bool> filter) where TRes : TokenBase_t {
			var pp = tokenTable.Tokens;
			if (pp == null)
				return null;
			// The query is materialized inside the lock, so callers enumerate a snapshot taken
			// under it.
			lock (pp)
				return pp.OfType<TRes>().Where(token => filter(token)).ToList();
		}

		public static IEnumerable<TRes> FilterTokens<TRes>(this ITokenTable tokenTable) where TRes : TokenBase_t {
			var pp = tokenTable.Tokens;
			if (pp == null)
				return null;
			lock (pp)
				return pp.OfType<TRes>().ToList();
		}
	}
}
