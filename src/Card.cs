using System.Windows.Forms;

// The rounded panels of the window: Launcher gives them their colour and RoundPanel their shape.
internal class Card : Panel {
    public Card() {
        // The labels on a card have transparent backgrounds and repaint with it; buffering keeps
        // them from flickering while the settings panel slides over the cards.
        DoubleBuffered = true;
    }
}
