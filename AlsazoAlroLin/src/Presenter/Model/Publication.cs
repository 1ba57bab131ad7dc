/*
 * Plain data record of one published presentation: its presentation, code, publish and expiry
 * times, slide count, and upload-completion flag, with no logic.
 */
using System;

namespace Alsazo.AlroLin.Presenter.Model
{
    public class Publication
    {
        public string Id { get; set; }
        public Presentation Presentation { get; set; }
        public string Code { get; set; }
        public DateTime PublishedAt { get; set; }

        public DateTime ValidUntil { get; set; }
        public int MaxSlideShown { get; set; }
        public bool IsUploadCompleted { get; set; }
    }
}
