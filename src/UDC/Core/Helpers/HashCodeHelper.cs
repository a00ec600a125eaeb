using System.Runtime.CompilerServices;

namespace NationalInstruments.UDC.Core.Helpers
{
    public static class HashCodeHelper
    {
        /// <summary>
        /// This method combines two hash codes and is recommended in the MSDN best practices. Scalability is a very important factor,
        /// therefore careful consideration was taken in the implementation.
        /// http://msdn.microsoft.com/en-us/library/system.object.gethashcode.aspx
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CombineHashCodes(int? hashCode1, int? hashCode2)
        {
            return CombineHashCodes(ToInt32(hashCode1), ToInt32(hashCode2));
        }

        /// <summary>
        /// This method combines two hash codes and is recommended in the MSDN best practices. Scalability is a very important factor,
        /// therefore careful consideration was taken in the implementation.
        /// http://msdn.microsoft.com/en-us/library/system.object.gethashcode.aspx
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CombineHashCodes(int hashCode1, int hashCode2)
        {
            // (h << 5) + h is h * 33, wrapping on overflow in the default unchecked context. For
            // example, 1 and 2 give 33 ^ 2 = 35.
            return ((hashCode1 << 5) + hashCode1) ^ hashCode2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ToInt32(int? hashCode)
        {
            // A null hash counts as 0, so null and a zero hash combine alike.
            return hashCode ?? 0;
        }
    }
}
