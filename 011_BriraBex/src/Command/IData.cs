/*
 * Declares CreateDummyData, one parameterless method for implementers to supply.
 */
namespace BriraBex.Command
{
    internal interface IData
    {
        void CreateDummyData();
    }
}
