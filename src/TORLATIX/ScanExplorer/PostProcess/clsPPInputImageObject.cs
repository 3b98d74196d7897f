/*
 * Pairs an original bitmap with its edge bitmap so both travel as one object. The second
 * constructor assigns both fields from another instance.
 */
using TORLATIX.ScanEx.Base;

namespace TORLATIX.ScanExplorer.PostProcess
{
    public class clsPPInputImageObject
    {        
        public clsBMP m_Image2original;
        public clsBMP m_Image2edge;
        
        public clsPPInputImageObject(clsBMP Image2original, clsBMP Image2edge)
        {
            this.m_Image2original = Image2original;
            this.m_Image2edge = Image2edge;
        }
        public clsPPInputImageObject(clsPPInputImageObject inputimageobject)
        {
            this.m_Image2original = inputimageobject.m_Image2original;
            this.m_Image2edge = inputimageobject.m_Image2edge;
        }

    }
}
