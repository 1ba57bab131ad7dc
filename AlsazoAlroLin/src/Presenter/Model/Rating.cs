/*
 * Plain record of one rating: a comment, when and by whom it was given, and a star count.
 */
using System;

namespace Alsazo.AlroLin.Presenter.Model
{
    public class Rating
    {
        public string Comment { get; set; }
        public DateTime GivenAt { get; set; }
        public User GivenBy { get; set; }

        public int Stars { get; set; }
    }
}
