/*
 * Maps each of the four user states to its lowercase key; any other value throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace Firebase {
    public static class FirebaseUserStateHelper {
        public static string GetKey(FirebaseUserState state) {
            return state switch {
                FirebaseUserState.Anonymous => "anonymous",
                FirebaseUserState.Standard => "standard",
                FirebaseUserState.Tester => "tester",
                FirebaseUserState.Admin => "admin",
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }
    }
}
