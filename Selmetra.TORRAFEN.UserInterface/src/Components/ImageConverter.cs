/*
 * Turns a System.Drawing.Image into a WPF BitmapImage for data binding. It encodes the image as
 * BMP into a memory stream and lets the BitmapImage decode that stream. A null value passes
 * through as null, and converting back always throws.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    [ValueConversion(typeof(System.Drawing.Image), typeof(System.Windows.Media.ImageSource))]
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
            return null;        
            }
            var bitmapImage = new BitmapImage();
            // A value that is not a System.Drawing.Image fails this cast with
            // InvalidCastException.
            System.Drawing.Image img = ((System.Drawing.Image)value);
            bitmapImage.BeginInit();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Save leaves the stream positioned at its end. Without the rewind below, the
            // BitmapImage would start reading past the data.
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            // Rewind the stream...
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter,  System.Globalization.CultureInfo culture)
        {
            throw new ErrorException("Not implemented yet");
        }
    }
}
