/*
 * Display settings for a queue monitor; by default there are no carousel images and
 * KeepReadyOrderMinutes is 3.
 */
namespace FenteTia.Models
{
    public class CustomerQueueMonitorSettings
    {
        public string[] CarouselImages { get; set; } = [];
        public int ImageScrollPauseMilliseconds { get; set; }
        public string BackgroundColor { get; set; }
        public int KeepReadyOrderMinutes { get; set; } = 3;
    }
}
