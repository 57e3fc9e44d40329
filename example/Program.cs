using System;
using System.IO;
using System.IO.Packaging;
using System.Threading;

using FENROZA.BackEnd.FileCrawling;
using FENROZA.BackEnd.MediaDB;
using FENROZA.Common.Model;
using FENROZA.Common.Utility.Mediator;

/// <summary>
/// Does the host program's part: crawls the folder given as the first argument, then lists the
/// items that the optional second argument finds (all items without it).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: Example.exe <media folder> [search term]");
            return 1;
        }

        // A WPF host has the pack: URI scheme registered, which ContentItem's default images need.
        string packScheme = PackUriHelper.UriSchemePack;
        Environment.SetEnvironmentVariable("FUSIONMEDIA_INDEXED_FOLDERS", Path.GetFullPath(args[0]));

        ManualResetEvent passEnded = new ManualResetEvent(false);
        Mediator.Instance.Register(MediatorTopic.WriteStatus, message => Console.WriteLine("status: " + ((StatusMessageModel)message).Message));
        Mediator.Instance.Register(MediatorTopic.VisualizerSearchCompleted, changes =>
        {
            Tuple<bool, bool> addedRemoved = changes as Tuple<bool, bool>;
            if (addedRemoved != null)
            {
                Console.WriteLine("crawl completed: added {0}, removed {1}", addedRemoved.Item1, addedRemoved.Item2);
            }
        });
        Mediator.Instance.Register(MediatorTopic.MessageViewerClear, message => passEnded.Set());

        FileCrawler crawler = FileCrawler.Instance;
        crawler.SignalFileCrawler();
        passEnded.WaitOne();

        foreach (ContentItem item in MediaDbDAL.Instance.GetContentItems(args.Length > 1 ? args[1] : null))
        {
            Console.WriteLine("{0} | {1} | artist: {2} | album: {3} | thumbnail: {4}", item.DisplayName, item.FileKind, item.Artist, item.Album, item.LocalThumbnailPath);
        }
        crawler.Dispose();
        return 0;
    }
}
