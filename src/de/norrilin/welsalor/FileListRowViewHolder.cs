/*
 * Fills one row of a file list: name, text size, colour and icon. A file that the document handler
 * reports as already checked out is shown in orange, while other files and all folders stay white.
 * The text size is 2 percent of the screen height, for example 38 px at 1920.
 */
using Android.Content.Res;
using Android.Graphics;
using de.norrilin.welsalor;
using Android.Util;
using Android.Widget;
using Java.Lang;

namespace de.norrilin.welsalor
{
    public class FileListRowViewHolder : Object
    {
        /// <summary>
        /// Set once in the constructor, so a recycled row keeps the same views.
        /// </summary>
        public TextView TextView { get; private set; }
        public ImageView ImageView { get; private set; }

        public FileListRowViewHolder(TextView textView, ImageView imageView)
        {
            TextView = textView;
            ImageView = imageView;
        }

        public void Update(string fileName, string FullName, bool IsFile, int fileImageResourceId)
        {
            TextView.Text = fileName;
            TextView.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);
            // White is set on every call before the check below, so a recycled row never keeps the
            // orange from an earlier item.
            TextView.SetTextColor(ColorStateList.ValueOf(Color.White));


            // Only files are looked up in the document handler; FullName is passed to it, not the
            // displayed name.
            if (IsFile)
            {
                if (Konfiguration.OperationalData.DocumentHandler.GetFileAlreadyCheckedOut(FullName) == true)
                {
                    TextView.SetTextColor(ColorStateList.ValueOf(Color.ParseColor("#ffaa00")));
                }
            }            

            ImageView.SetImageResource(fileImageResourceId);
        }
    }
}
