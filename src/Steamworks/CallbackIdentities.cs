/*
 * Returns the callback number that a struct declares through CallbackIdentityAttribute, using the
 * first such attribute found, and throws when the type has none.
 */
using System;

namespace Steamworks
{
    class CallbackIdentities
    {
        public static int GetCallbackIdentity(Type callbackStruct)
        {
            Object[] attributes = callbackStruct.GetCustomAttributes(typeof(CallbackIdentityAttribute), false);
            foreach (CallbackIdentityAttribute attrib in attributes)
            {
                return attrib.Identity;
            }
            throw new Exception("Callback number not found for struct " + callbackStruct);
        }

    }
}
