/*
 * Callbacks for layout changes to a tall image and description text blocks.
 */
using System;
using System.Windows.Controls;

namespace Cytedex.Utils
{
    public interface IRequestLayoutChange
    {
        void LayoutTallImage();
        void LayoutDescription(Action<TextBlock, TextBlock> layoutTextBlocks);
    }
}
