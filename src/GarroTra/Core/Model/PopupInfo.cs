/*
 * Holds one popup notification: its text, optional image and cached copy, time, importance,
 * buttons, and the IPopupOperater that acts on it.
 */
using GarroTra.Core.Communication;
using System;

namespace GarroTra.Core.Model
{
    public class PopupInfo
    {
        public string ID { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string ReplyContent { get; set; }

        public string Image { get; set; }

        public string ImageCachePath { get; set; }

        public DateTime Time { get; set; }

        public bool IsImportant { get; set; }

        public PopupButtonTypes[] ButtonTypes { get; set; }

        public IPopupOperater PopupOperater { get; set; }

        /// <summary>
        /// Two popups count as the same when title and content match exactly and their times are
        /// under two seconds apart in either direction. For example, 1.5 s apart counts as the
        /// same, but 2 s does not, and a null other throws.
        /// </summary>
        public bool IsSame(PopupInfo other)
        {
            if (this.Title == other.Title && this.Content == other.Content)
            {
                var diff = (this.Time - other.Time).TotalSeconds;
                return Math.Abs(diff) < 2;
            }
            return false;
        }

        public bool IsHold { get; set; }//需要保留， list

        public string Address { get; set; }

        public DataTypes DataType { get; set; }

        public string package { get; set; }//包名 keep 
    }
}
