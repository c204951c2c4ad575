using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Administrator.Client
{
    public static class Tile
    {
        public static BitmapSource GetTileImageUsingArray(int width, int height, string uri)
        {
            // Loaded without delay so the pixel size is known once SetSource returns; the tile
            // counts below depend on it.
            BitmapImage bitmap = new BitmapImage
                                        {
                                            CreateOptions = BitmapCreateOptions.None
                                        };
            // uri must name a resource packaged with the application.
            System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(new Uri(uri, UriKind.Relative));
            bitmap.SetSource(sri.Stream);
            WriteableBitmap target = new WriteableBitmap(width, height);
            WriteableBitmap source = new WriteableBitmap(bitmap);

            // calculate how frequent we will need a full stretch... 
            int dupsw = (int)Math.Floor((double)(width / source.PixelWidth));
            // Width 100 with a 30-pixel tile gives 3 whole copies plus 10 remaining columns.
            int dcolsw = Math.Min(width % source.PixelWidth, width);
            // Likewise, height 70 gives 2 whole bands plus 10 rows.
            int dupsh = (int)Math.Floor((double)(height / source.PixelHeight));
            int drowsh = Math.Min(height % source.PixelHeight, height);

            int targetPosition = 0;

            // start by stretching a modulo of width to 1 full with o...  
            int destSize = width * source.PixelHeight;
            // One band is tile-height rows of exactly width pixels each, so targetPosition runs on
            // across rows without gaps.
            int[] destLine = new int[destSize];
            for (int row = 0; row <= source.PixelHeight - 1; row++)
            {
                int baseIndex = row * source.PixelWidth;
                for (int col = 0; col < dupsw; col++)
                {
                    // copy to the destLine, dupsw times 
                    Array.Copy(source.Pixels, baseIndex, destLine, targetPosition, source.PixelWidth);
                    targetPosition += source.PixelWidth;
                }
                // copy the remainder.
                Array.Copy(source.Pixels, baseIndex, destLine, targetPosition, dcolsw);
                targetPosition += dcolsw;
            }

            targetPosition = 0;

            // now copy lines until we have the one to target heigth.
            for (int col = 0; col < dupsh; col++)
            {
                // copy to the targetLoation...
                Array.Copy(destLine, 0, target.Pixels, targetPosition, destSize);
                targetPosition += destSize;

            }
            // copy the remainder 
            Array.Copy(destLine, 0, target.Pixels, targetPosition, width * drowsh);

            // Needed so the written pixels are shown.
            target.Invalidate();
            return target;
        }
    }

}
