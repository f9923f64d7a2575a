/*
 * Shared types for HTTP page downloads: the states a page can be in, the callback signatures for a
 * finished download and for log updates, and how a download request was started.
 */
using System.Windows.Forms;

namespace Mixi.Http
{
    public enum HttpPageState
    {
        NOTYET,
        ERROR,
        WAITRESPONSE,
        DOWNLOADING,
        COMPLETE
    }

    /// <summary>
    /// HTTP Responseが帰ってきたあと
    /// メディアタイプ別に後処理をする。
    /// </summary>
    public delegate void DownloadCompleteHandler(string html, HttpPage request, HttpPageRequestType type);

    public delegate void HttpLogUpdateHandler(HttpPage page, string diff);

    /// <summary>
    /// ダウンロードリクエストの種類
    /// </summary>
    public enum HttpPageRequestType
    {
        UNDEFINED,
        MANUAL,
        BROWSER
    }
}
