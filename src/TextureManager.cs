/*
 * Keeps the editor's textures in one list and mirrors each in an optional thumbnail list and list
 * view, so that a texture's list position, its thumbnail's image index and its list view item
 * index stay equal. Lookups by name ignore case and, on first request, load a file from the data
 * folder through FileSystem; render target entries get a placeholder thumbnail instead. A reload
 * pass refills the existing objects and only updates the item labels. ImageList must be assigned
 * before ListView, because only the ListView setter attaches the image list.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;
using DemoEditor._3DS;
using System.IO;
using System.Drawing.Imaging;

namespace DemoEditor
{
    class TextureManager
    {
        public List<MyTexture> Textures
        {
            get { return textures; }
        }

        public Device Device
        {
            get { return device; }
            set { device = value; }
        }

        public ImageList ImageList
        {
            get { return imageList; }
            // Thumbnails are fixed at 72×72 whatever size the source images have.
            set { imageList = value; imageList.ImageSize = new System.Drawing.Size(72, 72); }
        }

        public ListView ListView
        {
            get { return listView; }
            set
            {
                listView = value;
                if (imageList == null)
                {
                    // Goes through the ImageList setter, so the new list also gets the 72×72 size.
                    ImageList = new ImageList();
                }
                // Sorting would move items away from texture list order, which refresh and the
                // index lookups rely on.
                listView.Sorting = SortOrder.None;
                listView.LargeImageList = imageList;
            }
        }

        private void deleteTextureByName(string name)
        {
            // Names are compared case-insensitively, but the list view item is removed by the name
            // as given.
            for (int i = 0; i < textures.Count; i++)
            {
                if (textures[i].Name.ToLower() == name.ToLower())
                {
                    textures.RemoveAt(i);
                    listView.Items.RemoveByKey(name);
                    // Its thumbnail goes too, and the items after it move up one image, so an image
                    // index stays equal to the list position.
                    if (imageList != null)
                    {
                        imageList.Images.RemoveAt(i);
                        for (int j = i; j < listView.Items.Count; j++)
                            listView.Items[j].ImageIndex = j;
                    }
                }
            }
        }

        public MyTexture getTextureByName(string name)
        {
            // Plain lookup of a file texture: it loads the texture if it is absent and never
            // reloads it.
            return getTextureByName(name, false, 0, 0);
        }

        public MyTexture getTextureByName(string name, bool isRTS, int width, int height)
        {
            return getTextureByName(name, isRTS, width, height, false);
        }

        public MyTexture getTextureByName(string name, bool isRTS, int width, int height, bool reload)
        {
            return getTextureByName(name, isRTS, width, height, reload, false);
        }

        /// <summary>
        /// Like getTextureByName but never loads; it returns null for an empty or unknown name.
        /// </summary>
        public MyTexture findTextureByName(string name)
        {
            if (name == "") return null;
            for (int i = 0; i < textures.Count; i++)
            {
                if (textures[i].Name.ToLower() == name.ToLower())
                {
                    return textures[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cached entry unless reload is set. With reload, the last matching entry is
        /// refilled in place, so references held elsewhere stay valid. Returns null for an empty
        /// name or when the file cannot be loaded.
        /// </summary>
        public MyTexture getTextureByName(string name, bool isRTS, int width, int height, bool reload, bool floatingPointFormat)
        {
            if (name == "") return null;

            MyTexture tex = null;
            int i;
            for (i = 0; i < textures.Count; i++)
            {
                if (textures[i].Name.ToLower() == name.ToLower())
                {
                    if (!reload)
                    {
                        return textures[i];
                    }
                    else
                    {
                        tex = textures[i];
                    }
                }
            }

            // Reached only when a new entry is made or a reload was asked for.
            Helper.verboseLine("Loading texture " + name);

            if (tex == null)
            {
                tex = new MyTexture();
            }

            Stream str = null;

            if (!isRTS)
            {
                // File textures are read from the data folder; for example, "wood.png" opens
                // "data\wood.png".
                str = FileSystem.getStreamForFilename("data\\" + name);

                try
                {
                    str.Seek(0, SeekOrigin.Begin);
                    // The old texture is dropped before loading, so a failed reload leaves the
                    // entry without one.
                    tex.Texture = null;
                    tex.Texture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(device, str);
                }
                catch (Exception e)
                {
                    Helper.verboseLine("Couldn't load texture " + name);
                    Helper.verboseLine("Msg: " + e.Message + "\r\n" + e.StackTrace);
                    if (str != null)
                        str.Close();
                    return null;
                }
                tex.IsRTS = false;
                // The size comes from the top mip level of what was actually loaded.
                tex.Width = tex.Texture.GetSurfaceLevel(0).Description.Width;
                tex.Height = tex.Texture.GetSurfaceLevel(0).Description.Height;
            }
            else
            {
                // Render targets keep the caller's size; no file is read and str stays null.
                tex.IsRTS = true;
                tex.Width = width;
                tex.Height = height;
            }

            tex.Name = name;
            tex.IsFloatingPoint = floatingPointFormat;

            tex.init();
            // New entries are appended last, so their thumbnail and item index is textures.Count -
            // 1, for example 4 for the fifth texture.
            if (!reload)
            {
                textures.Add(tex);
                if (!isRTS)
                {
                    if (imageList != null)
                    {
                        // The stream was consumed by the texture loader and must be rewound to
                        // build the thumbnail. The list gets a copy, so the stream can be closed.
                        str.Seek(0, SeekOrigin.Begin);
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(str))
                            imageList.Images.Add(new System.Drawing.Bitmap(image));
                    }
                    if (listView != null)
                    {
                        listView.Items.Add(name, name, textures.Count - 1);
                    }
                }
                else
                {
                    if (imageList != null)
                    {
                        // Render targets have no image data, so a placeholder file from the
                        // working directory is shown.
                        imageList.Images.Add(System.Drawing.Image.FromFile("RTS_Dummy.jpg"));
                    }
                    if (listView != null)
                    {
                        listView.Items.Add(name, name, textures.Count - 1);
                    }
                }
            }
            else
            {
                // A reload moves no positions; only the reference counts in the labels change.
                refresh();
            }
            if (str != null)
                str.Close();
            return tex;

        }

        /// <summary>
        /// Returns a render target entry of exactly width×height. An existing entry of another size
        /// is deleted and replaced; for example, asking for 512×512 under a name held at 256×256
        /// reallocates. An empty name makes the lookup return null, so a new entry is created.
        /// </summary>
        public MyTexture addRTSTexture(int width, int height, string name, bool floatingPointFormat = false)
        {
            MyTexture myTex = null;

            myTex = getTextureByName(name, true, width, height, false, floatingPointFormat);

            if (myTex != null)
            {
                if (myTex.Width != width || myTex.Height != height)
                {
                    Helper.verboseLine("RTS texture has wrong size, needs to be reallocated");
                    deleteTextureByName(name);
                    myTex = null;
                }
            }

            if (myTex == null)
            {
                myTex = new MyTexture();
                // Allocates one mip level of 32-bit ARGB in the default pool, as Direct3D requires
                // for render targets.
                myTex.Texture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
                if (myTex.Texture == null)
                {
                    Helper.errorExit("Couldn't allocate render target");
                }

                myTex.Name = name;
                textures.Add(myTex);
                if (imageList != null)
                {
                    imageList.Images.Add(System.Drawing.Image.FromFile("RTS_Dummy.jpg"));
                }
                if (listView != null)
                {
                    listView.Items.Add(name, name, textures.Count - 1);
                }
            }
            // These are set on both paths, so an entry returned by the lookup is also marked as a
            // render target.
            myTex.Width = width;
            myTex.Height = height;
            myTex.IsRTS = true;

            return myTex;
        }

        public string getNameForIndex(int index)
        {
            // Returns an empty string when no list view is attached or the index is out of range.
            if (listView == null || index < 0 || index >= listView.Items.Count) return "";
            if (listView != null)
            {
                return listView.Items[index].Name;
            }
            return "";
        }

        public int getIndexForName(string name)
        {
            if (name == "")
            {
                return -1;
            }
            if (listView != null)
            {
                // IndexOfKey gives -1 for an unknown name; because the list stays unsorted, a
                // found index equals the texture's list position.
                return listView.Items.IndexOfKey(name);
            }
            return -1;
        }

        public void refresh()
        {
            if (listView != null)
            {
                // Assumes the list view holds at least as many items as there are textures.
                int j = 0;
                for (int i = 0; i < textures.Count; i++)
                {
                    // Each label becomes the key plus the texture's reference count; for example,
                    // "wall.jpg" with three users reads "wall.jpg (3)".
                    listView.Items[j].Text = listView.Items[j].Name + " (" + textures[listView.Items.IndexOfKey(listView.Items[j].Name)].getRefCount() + ")";
                    j++;
                }
                listView.Refresh();
            }
        }

        public void reloadTextures()
        {
            // Each call reloads in place with the stored kind, size and format, so entries keep
            // their positions and identities.
            for (int i = 0; i < textures.Count; i++)
            {
                getTextureByName(textures[i].Name, textures[i].IsRTS, textures[i].Width, textures[i].Height, true, textures[i].IsFloatingPoint);
            }
        }

        private List<MyTexture> textures = new List<MyTexture>();
        private ImageList imageList;
        private ListView listView;
        private Device device;
    }
}
