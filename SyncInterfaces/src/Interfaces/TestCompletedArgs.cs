/*
 * Event arguments holding one settable Cancel flag, which is false until set.
 */
namespace SyncInterfaces.Interfaces
{
    public class TestCompletedArgs
    {
        public TestCompletedArgs()
        {
        }

        public bool Cancel { get; set; }
    }
}
