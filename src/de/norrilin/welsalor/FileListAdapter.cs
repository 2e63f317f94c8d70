/*
 * Shows FileSystemInfo entries as rows built from the file_list_item layout, each with a name and
 * a folder or file icon. The owner replaces all rows at once through AddDirectoryContents, and
 * GetView binds each row through a holder kept in the row's Tag.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace de.norrilin.welsalor
{
    
    public class FileListAdapter : ArrayAdapter<FileSystemInfo> 
    {
        private readonly Context _context;

        public FileListAdapter(Context context, IList<FileSystemInfo> fsi)
            : base(context, Resource.Layout.file_list_item, Android.Resource.Id.Text1, fsi)
        {
            _context = context;
        }

        /// <summary>
        /// Replaces every row: it clears the list, then adds all entries and signals a change, or
        /// signals the data invalid when the new set is empty.
        /// </summary>
        public void AddDirectoryContents(IEnumerable<FileSystemInfo> directoryContents)
        {
            Clear();
            if (directoryContents.Any())
            {
                AddAll(directoryContents.ToArray());
                NotifyDataSetChanged();
            }
            else
            {
                NotifyDataSetInvalidated();
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var file = GetItem(position);

            FileListRowViewHolder vh;
            View v;

            // New rows are inflated once and keep their holder in Tag; recycled rows reuse that
            // holder, so FindViewById runs only for inflated rows.
            if (convertView == null)
            {
                v = Helpers.GetLayoutInflater(_context).Inflate(Resource.Layout.file_list_item, parent, false);
                var text = v.FindViewById<TextView>(Resource.Id.list_item_text);
                var image = v.FindViewById<ImageView>(Resource.Id.list_item_image);
                vh = new FileListRowViewHolder(text, image);
                v.Tag = vh;
            }
            else
            {
                v = convertView;
                vh = (FileListRowViewHolder)v.Tag;
            }
            // The third argument is true for any entry that is not a directory, and directories
            // get the folder icon.
            vh.Update(file.Name, file.FullName, (!file.IsDirectory()), file.IsDirectory() ? Resource.Drawable.folder_icon : Resource.Drawable.file_icon);

            return v;
        }
    }

}
