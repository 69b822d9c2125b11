/*
 * Six combinations of box, image and text; ShowBoxAndText is zero.
 */
namespace JalbeLia.Data.Model
{
    public enum QuestionMode
    {
        ShowBoxAndText,
        ShowImage,
        ShowImageAndText,
        ShowBoxAndImageAndText,
        ShowBoxAndImage,
        ShowBox
    }
}
