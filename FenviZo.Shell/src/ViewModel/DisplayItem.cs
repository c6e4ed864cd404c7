/*
 * One monitor the SLM screen can be shown on, as the options dialog lists it.
 */
namespace FenviZo.Shell.ViewModel
{
    public class DisplayItem
    {
        public int AdapterId { get; set; }
        public int MonitorId { get; set; }
        public string Name { get; set; }
    }
}
