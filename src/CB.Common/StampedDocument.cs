/*
 * Replaces each page with a wrapper whose GetImage copies the host image into a new Bitmap,
 * disposes the host's image and draws the stamp in red bold type at the top-left corner; the
 * caller owns the copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Kofax.Eclipse.Base;

namespace CB.Common
{
    // A document whose page images carry the demonstration stamp; the host's images stay as they
    // are.
    public class StampedDocument : NoNullFieldDocument
    {
        public StampedDocument(IDocument document)
            : base(document)
        {
        }

        public override IEnumerable<IPage> Pages
        {
            get { return m_Document.Pages.Select(page => new StampedPage(page)); }
        }

        private class StampedPage : IPage
        {
            private readonly IPage m_Page;

            public StampedPage(IPage page)
            {
                m_Page = page;
            }

            public Image GetImage()
            {
                Bitmap stamped;
                using (Image image = m_Page.GetImage())
                {
                    // Drawing needs a copy, because Graphics.FromImage throws on indexed formats
                    // such as 1-bit scans.
                    stamped = new Bitmap(image);
                }
                // The type height is a tenth of the width, with a minimum of 12 pixels: an image
                // 2480 wide gives 248, and one 100 wide gives 12.
                using (Graphics graphics = Graphics.FromImage(stamped))
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(12, stamped.Width / 10), FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    graphics.DrawString("DEMONSTRATION", font, Brushes.Red, 0, 0);
                }
                return stamped;
            }
        }
    }
}
