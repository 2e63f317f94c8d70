/*
 * Draws one folder row: it sets the name and a text size of 2 percent of the screen height, and
 * colours the text green when the folder is selected and red when it is not. Both branches set a
 * colour, so a recycled row never keeps the previous state.
 */
using Android.Content.Res;
using Android.Graphics;
using de.norrilin.welsalor;
using Android.Util;
using Android.Widget;
using Java.Lang;

namespace de.norrilin.welsalor
{
    public class FolderListRowViewHolder : Object
    {
        public TextView TextView { get; private set; }
        public ImageView ImageView { get; private set; }

        public FolderListRowViewHolder(TextView textView, ImageView imageView)
        {
            TextView = textView;
            ImageView = imageView;
        }

        /// <summary>
        /// The colour is chosen by Highlight alone; the image resource is always applied as given.
        /// </summary>
        public void Update(string FolderName, bool Highlight, int fileImageResourceId)
        {
            TextView.Text = FolderName;
            TextView.SetTextSize(ComplexUnitType.Px, Konfiguration.OperationalData.ScreenHeight * 2 / 100);

            if (Highlight)
            {
                TextView.SetTextColor(ColorStateList.ValueOf(Color.Green));
            }
            else
            {
                TextView.SetTextColor(ColorStateList.ValueOf(Color.Red));
            }

            ImageView.SetImageResource(fileImageResourceId);
        }
    }
}
