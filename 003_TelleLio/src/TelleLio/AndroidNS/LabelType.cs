/*
 * Label text styles; values are implicit, so Title is 0 and PrimaryText is 5.
 */
namespace TelleLio.AndroidNS
{
    public enum LabelType
    {
        Title, Subtitle, Text, TitleText, SubtitleText, PrimaryText
    }
}
