/*
 * Runs the library's asynchronous decode and, given a second path, its encode, polling each
 * progress object every 50 ms until Completed and exiting with 1 if it holds an Exception. The
 * frames that get re-encoded are the decoded, already composed full-screen images.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using SimpleGif;

#endregion

// Decodes IN.gif, printing progress, then its size and each frame's delay. With OUT.gif it encodes
// the frames again and writes them there.
var progress = Gif.Decode(File.ReadAllBytes(args[0]));
while (!progress.Completed)
{
    Console.WriteLine("decoding {0} of {1}", progress.Progress, progress.FrameCount);
    Thread.Sleep(50);
}
if (progress.Exception != null)
{
    Console.WriteLine(progress.Exception);
    return 1;
}
var gif = progress.Gif;
Console.WriteLine("decoded {0} of {1}", progress.Progress, progress.FrameCount);
Console.WriteLine("{0} x {1}, {2} frames", gif.Width, gif.Height, gif.Frames.Count);
for (var i = 0; i < gif.Frames.Count; i++)
    Console.WriteLine("frame {0}: delay {1}", i, gif.Frames[i].Delay);
// With no output path, the program stops after reporting and exits with 0.
if (args.Length < 2)
    return 0;

var encoding = gif.Encode();
while (!encoding.Completed)
{
    Console.WriteLine("encoding {0} of {1}", encoding.Progress, encoding.ProgressMax);
    Thread.Sleep(50);
}
if (encoding.Exception != null)
{
    Console.WriteLine(encoding.Exception);
    return 1;
}
File.WriteAllBytes(args[1], encoding.Result);
Console.WriteLine("encoded {0} of {1}, wrote {2} bytes to {3}", encoding.Progress, encoding.ProgressMax, encoding.Result.Length, args[1]);
return 0;
