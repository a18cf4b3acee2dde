/*
 * Declares an empty internal class with no members.
 */
namespace EldeTra.MVVM.Instruments._Shared.UserLogin 
{ 
    class MUserLogin 
    { 
    }
}
