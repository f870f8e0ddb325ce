/*
 * Contract for objects that can reset themselves to their default state.
 */
namespace SeldeTro
{
    public interface IAcpCommon
    {
        void ResetToDefault();
    }
}
