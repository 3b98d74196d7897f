/*
 * Keeps the working images of the post-processing run in static fields shared by all callers,
 * replacing each one whenever its create method runs. SaveSSImage cuts a region from the output
 * image, scales it, converts it to RGB and optionally sharpens it. It then saves the result as a
 * JPEG whose name carries the file number and the millimetre range it covers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using TORLATIX.Core;
using TORLATIX.ScanEx.Base;



namespace TORLATIX.ScanExplorer.PostProcess
{
    class clsPPImages
    {
        public static clsBMP m_output;
        public static clsBMP m_image1original;
        public static clsBMP m_image2original;
        public static clsBMP m_image2edge;

        public static void createImage2original(String name)
        {
            m_image2original = new clsBMP(name); 
        }
        public static void createImage2original(clsBMP image)
        {
            m_image2original = new clsBMP(image);
        }
        public static void createImage2edge(clsBMP bmp)
        {         
            m_image2edge = new clsBMP(bmp);
        }
        public static void createImage1original(clsBMP bmp, Rectangle region)
        {
            m_image1original = new clsBMP(bmp, region);
        }
        public static void createImage1original(String name)
        {
            m_image1original = new clsBMP(name);    
        }
        public static void createOutput(int width, int height)
        {
            m_output = new clsBMP(width,height);
        }


        /// <summary>
        /// m_output must have been created and config.distMMend set before the call.
        /// </summary>
        public static void SaveSSImage(clsPPConfigParams config, Rectangle region, int destwidth)
        {
            clsBMP tempSS = new clsBMP(m_output.ResizeBitmap(destwidth, region));
            tempSS.YUVtoRGB();
            if (config.sharpen) { tempSS.SharpenFilter();}
            // The casts truncate and the D formats pad: file 7 from 1234.6 to 2500.2 mm at width
            // 800 gives tempSS0007_001234_002500_0800.jpg.
            string name = "\\tempSS" + config.filenumber.ToString("D4") + "_" + ((int)config.distMMbegin).ToString("D6") + "_" + ((int)config.distMMend).ToString("D6") + "_" + tempSS.width.ToString("D4") + ".jpg";
            tempSS.SaveJPG(config.path + name, config.compression);
            // The next image starts where this one ended and gets the next file number.
            config.distMMbegin = config.distMMend;
            config.filenumber++;
        }
    }
}
