/*
 * Returns a random RGB color. For each channel it picks a random lower bound from 0 to 255, then a
 * value between that bound and 255, which skews colors toward light.
 */
namespace JalbeLia.Droid.CustomColor;

public static class CustomColor
{
    public static global::Android.Graphics.Color GenerateRandomColor()
    {
        var rnd = new Random();

        var min = rnd.Next(256);
        var red = rnd.Next(min, 256);
        min = rnd.Next(256);
        var green = rnd.Next(min, 256);
        min = rnd.Next(256);
        var blue = rnd.Next(min, 256);

        return global::Android.Graphics.Color.Rgb(red, green, blue);
    }
}
