/*
 * Five level states valued 0 to 4, so Transition is the default value.
 */
namespace Bubbles
{
    public enum LevelState 
    {
        Transition,
        Intro,
        Playing,
        Succeeded,
        Failed,
    }
}
