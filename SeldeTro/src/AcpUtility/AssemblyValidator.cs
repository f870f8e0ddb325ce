using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SeldeTro.Exceptions;

namespace AcpUtility
{
    /// <summary>
    /// Lets only assemblies built with the same strong-name key as the asking assembly use it.
    /// </summary>
    public static class AssemblyValidator
    {
        /// <summary>
        /// The asking assembly is the one whose code calls this method; the caller is the first
        /// assembly further up the stack that is neither this one nor the asking one. Throws when
        /// the caller's public key token differs from the asking assembly's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCallerAuthorized()
        {
            Assembly own = typeof(AssemblyValidator).Assembly;
            StackFrame[] frames = new StackTrace(1, false).GetFrames();
            if (frames == null)
                return true;

            Assembly asking = frames[0].GetMethod().DeclaringType.Assembly;
            foreach (StackFrame frame in frames)
            {
                // Methods the runtime makes itself, such as Mono's wrapper that runs a static
                // constructor, have no metadata row and belong to no caller.
                MethodBase method = frame.GetMethod();
                if (method == null || method.DeclaringType == null || (method.MetadataToken & 0xFFFFFF) == 0)
                    continue;
                Assembly caller = method.DeclaringType.Assembly;
                if (caller == own || caller == asking)
                    continue;

                byte[] callerToken = caller.GetName().GetPublicKeyToken() ?? new byte[0];
                if (!callerToken.SequenceEqual(asking.GetName().GetPublicKeyToken() ?? new byte[0]))
                    throw new TornevanSecurityException();
                break;
            }
            return true;
        }
    }
}
