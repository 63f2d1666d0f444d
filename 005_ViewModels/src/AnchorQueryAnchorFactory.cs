/*
 * Declares a factory that adds nothing to the three-level base class.
 */
namespace ViewModels
{
    public class AnchorQueryAnchorFactory:BaseThreeLevelFactory
    {
    }
}
