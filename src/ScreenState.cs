/*
 * Two screen states; Active is zero, so it is the default value.
 */
namespace Bubbles
{
    public enum ScreenState 
    { 
        Active, 
        Hidden
    }
}
