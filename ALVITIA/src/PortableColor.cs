/*
 * Immutable color whose red, green, blue and alpha parts are stored as doubles on a 0 to 1 scale.
 * It can be built from hex text, a packed ARGB integer, 0–255 integers or 0–1 doubles. Equals
 * compares all four parts exactly, while ToString prints only #RRGGBB.
 */
using System;

public class PortableColor : IEquatable<PortableColor>
{
    public double A { get; }
    public double B { get; }
    public double G { get; }
    public double R { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PortableColor"/> class with the specified red, green, blue and alpha values.
    /// </summary>
    public PortableColor(double r, double g, double b, double a)
    {
        this.R = r.Clamp(0.0, 1.0);
        this.G = g.Clamp(0.0, 1.0);
        this.B = b.Clamp(0.0, 1.0);
        this.A = a.Clamp(0.0, 1.0);
    }

    public override string ToString()
    {
        // Each channel is truncated, so 0.5 becomes 127, which prints as "7F". Alpha is left out,
        // so colors that differ only in alpha print the same text.
        return $"#{(int)(255 * this.R):X02}{(int)(255 * this.G):X02}{(int)(255 * this.B):X02}";
    }

    #region IEquatable

    public bool Equals(PortableColor? other)
    {
        if (other == null) { return false; }
        return this.A == other.A && this.R == other.R && this.G == other.G && this.B == other.B;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as PortableColor);
    }

    /// <summary>
    /// The hash is a sum of the four part hashes, so equal colors always get equal hashes.
    /// </summary>
    public override int GetHashCode() => this.A.GetHashCode() + this.B.GetHashCode() + this.G.GetHashCode() + this.R.GetHashCode();

    public static bool operator ==(PortableColor leftOperand, PortableColor rightOperand)
    {
        if (leftOperand is null) { return rightOperand is null; }
        return leftOperand.Equals(rightOperand);
    }

    public static bool operator !=(PortableColor leftOperand, PortableColor rightOperand)
    {
        return !(leftOperand == rightOperand);
    }

    #endregion

    #region Conversion

    /// <summary>
    /// After "#" is removed, three digits "f80" become "ffff8800" with opaque alpha prepended. Four
    /// digits are doubled with the first taken as alpha, six digits get "ff" prepended, and eight
    /// digits are read as AARRGGBB. Other lengths are parsed unchanged. Non-hex text throws
    /// FormatException, and a value above 32 bits throws OverflowException.
    /// </summary>
    public static PortableColor FromHex(string hex)
    {
        // ReSharper disable once PossibleNullReferenceException
        hex = hex.Replace("#", "");

        // expand short hex colors
        switch (hex.Length)
        {
            case 3:
                hex = $"ff{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
                break;
            case 4:
                hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}{hex[3]}{hex[3]}";
                break;
            case 6:
                hex = $"ff{hex}";
                break;
        }

        var conv = Convert.ToUInt32(hex.Replace("#", ""), 16);

        return FromUint(conv);
    }

    public static PortableColor FromUint(uint argb)
    {
        // For 0xFF336699 this gives r=0x33, g=0x66, b=0x99 and a=0xFF.
        return FromRgba((byte)((argb & 0x00ff0000) >> 0x10), (byte)((argb & 0x0000ff00) >> 8), (byte)(argb & 0x000000ff), (byte)((argb & 0xff000000) >> 0x18));
    }

    public static PortableColor FromRgba(int r, int g, int b, int a)
    {
        // Each part is divided by 255.0, so 255 becomes 1.0 and 51 becomes 0.2.
        return new PortableColor(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
    }

    /// <summary>
    /// The integer overloads use a 0–255 scale, so FromRgb(1, 0, 0) is almost black, whereas
    /// FromRgb(1.0, 0.0, 0.0) is pure red.
    /// </summary>
    public static PortableColor FromRgb(int r, int g, int b)
    {
        return FromRgba(r, g, b, 255);
    }

    public static PortableColor FromRgba(double r, double g, double b, double a)
    {
        return new PortableColor(r, g, b, a);
    }

    public static PortableColor FromRgb(double r, double g, double b)
    {
        return new PortableColor(r, g, b, 1);
    }

    #endregion
}
