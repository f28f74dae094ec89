using Android.Widget;

/// <summary>
/// The parts of the diagram screen: the diagram view and the drawable it shows, the state and
/// votes labels, the state text, the button that switches the diagram and the Image.txt settings.
/// </summary>
public class Image
{
    public ImageView image;
    public int ImageId;
    public TextView[] par;
    public TextView Text;
    public Button Change;
    public Image_Settings set;
}
