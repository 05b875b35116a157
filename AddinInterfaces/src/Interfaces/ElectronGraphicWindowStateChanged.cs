/*
 * Callback receiving the previous and new boolean state of a window.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void ElectronGraphicWindowStateChanged(bool prevState, bool newState);
}
