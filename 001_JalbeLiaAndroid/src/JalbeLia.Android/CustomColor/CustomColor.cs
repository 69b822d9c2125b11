namespace JalbeLia.Droid.CustomColor;

public static class CustomColor
{
    public static global::Android.Graphics.Color GenerateRandomColor()
    {
        var rnd = new Random();

        var r = rnd.Next(256);
        var green = rnd.Next(r, 256);
        r = rnd.Next(256);
        var blue = rnd.Next(r, 256);
        r = rnd.Next(256);
        var white = rnd.Next(r, 256);

        return global::Android.Graphics.Color.Rgb(green, blue, white);
    }
}
