
/*
 * An object with a long GUID that raises DP property changes, passing the new value and the
 * caller's member name.
 */
namespace BradeZo.PublicAPI
{
    public interface DPInterface
    {
        event Tools.DP.DPPropertyChanged DPPropertyChanged;
        void OnDPPropertyChanged(object value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "");
        long GUID { get; }
    }
}
