/*
 * A messenger message that carries a list of search results, exposed as Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TidSozluk;

public class VideoSearchResultsMessage: ValueChangedMessage<List<VideoSearchResult>>
{
    public VideoSearchResultsMessage(List<VideoSearchResult> value) : base(value)
    {
    }
}
