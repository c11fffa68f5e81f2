using OblaNo;
using Xunit;

public class FileSizeFormatProviderTests
{
    private static string SizeLabel(long size)
    {
        // "{0:fs}" reaches Format with the format "fs".
        return string.Format(new FileSizeFormatProvider(), "File size: {0:fs}", size);
    }

    [Fact]
    public void FsFormatChoosesTheUnitBySizeAndOtherFormatsStayUsual()
    {
        Assert.Equal("File size: 1023 B", SizeLabel(1023));
        Assert.Equal("File size: 1 KB", SizeLabel(1024));
        Assert.Equal("File size: 5 MB", SizeLabel(5L * 1024 * 1024));
        // GB is the largest unit.
        Assert.Equal("File size: 2048 GB", SizeLabel(2048L * 1024 * 1024 * 1024));
        // Formats other than fs are applied as usual, e.g. D5 pads 42 to 00042.
        Assert.Equal("1234 00042", string.Format(new FileSizeFormatProvider(), "{0} {1:D5}", 1234L, 42));
    }
}
