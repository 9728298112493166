/*
 * Declares an empty public class in the DentedPixel namespace, with no members.
 */
namespace DentedPixel
{
    public class LeanDummy
    {
    }
}
