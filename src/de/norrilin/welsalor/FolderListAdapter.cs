/*
 * Shows folder names in a list and colours each row from a selection array that is held by
 * reference. AddFolderList replaces all rows and stores the array. GetView inflates or reuses a
 * row, keeps a FolderListRowViewHolder in the view's Tag, and passes that row's flag to it. The
 * flag array must be at least as long as the list.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace de.norrilin.welsalor
{
    public class FolderListAdapter : ArrayAdapter<string>
    {
        private readonly Context _context;

        /// <summary>
        /// This holds the caller's array itself, so flags flipped by the caller show up on the next
        /// redraw.
        /// </summary>
        private bool[] FolderSelected;

        public FolderListAdapter(Context context, IList<string> fsi)
            : base(context, Resource.Layout.ItemFileChooser, Android.Resource.Id.Text1, fsi)
        {
            _context = context;
        }

        public void AddFolderList(IEnumerable<string> folderContents,bool[] Selected)
        {
            FolderSelected = Selected;
            // The old rows are dropped even when the new list is empty.
            Clear();

            if (folderContents.Any())
            {
                lock (this)
                {
                    foreach (string fsi in folderContents)
                        Add(fsi);
                }

                NotifyDataSetChanged();
            }
            else
            {
                // With no items the list is invalidated rather than changed.
                NotifyDataSetInvalidated();
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var file = GetItem(position);

            FolderListRowViewHolder fileViewHolder;
            View newCellView;
            // A new row is inflated only when Android has no view to recycle. The holder is kept
            // in Tag so later calls skip FindViewById.
            if (convertView == null)
            {
                newCellView = _context.GetLayoutInflater().Inflate(Resource.Layout.ItemFileChooser, parent, false);

                fileViewHolder = new FolderListRowViewHolder(newCellView.FindViewById<TextView>(Resource.Id.FolderName), newCellView.FindViewById<ImageView>(Resource.Id.FolderSelected));

                newCellView.Tag = fileViewHolder;
            }
            else
            {
                newCellView = convertView;
                fileViewHolder = (FolderListRowViewHolder)newCellView.Tag;
            }

            // Every row gets the same drawable; only the text colour shows whether the folder is
            // ticked.
            fileViewHolder.Update(file, FolderSelected[position], Resource.Drawable.yo);

            return newCellView;
        }
    }
}
