/*
 * Command-line example that loads one firmware file on the thread pool under a time limit, then
 * prints its header values and each frame. The outcome is a Result, and a failure's Error goes to
 * standard error. The exit code is 2 for wrong arguments, 1 for a failed result and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Functional;

namespace Jalterex.Example
{
    /// <summary>
    /// Loads a firmware file and prints what it holds: dotnet run -- FILE
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Jalterex.Example FILE");
                return 2;
            }

            string path = args[0];
            // The token passed to Task.Run only keeps Load from starting once it is cancelled; it
            // does not stop a Load that is already running.
            Result result = await ResultTimeoutExtension
                .ExecuteWithTimeout(token => Task.Run(() => Load(path), token), 30000, "Loading timed out.", CancellationToken.None)
                .Try(Print);

            if (result.IsFailure)
            {
                Console.Error.WriteLine(result.Error);
                return 1;
            }

            return 0;
        }

        private static FrameContainer Load(string path)
        {
            // The whole file is read into memory and handed over as one segment, together with the
            // bare file name without its directory.
            return ContainerLoader.FromArray(Path.GetFileName(path), new ArraySegment<byte>(File.ReadAllBytes(path)));
        }

        private static void Print(FrameContainer container)
        {
            // Header fields may be null when no frame supplied them. A null Version or DeviceId
            // prints as nothing, and Join turns null collections into empty text.
            Console.WriteLine($"version: {container.Version}");
            Console.WriteLine($"device id: {container.DeviceId}");
            Console.WriteLine($"spec id: {container.SpecId}");
            // A default segment, which is what remains when no image frame exists, has Count 0.
            Console.WriteLine($"image size: {container.Image.Count}");
            Console.WriteLine($"devices: {Join(container.Devices)}");
            Console.WriteLine($"firmware names: {Join(container.FirmwareNames)}");
            Console.WriteLine($"properties: {Join(container.Properties?.Select(entry => entry.Key + "=" + entry.Value))}");
            foreach (Frame frame in container.Frames)
            {
                Console.WriteLine($"frame: {Describe(frame)}");
            }
        }

        private static string Join(IEnumerable<string> items)
        {
            return items == null ? string.Empty : string.Join(", ", items);
        }

        private static string Describe(Frame frame)
        {
            switch (frame)
            {
                case Frame.Version version:
                    return $"version {version.Number}";
                case Frame.UInt32 number:
                    return $"uint32 {number.Id} {number.Value}";
                case Frame.Blob blob:
                    return $"blob {blob.Id} {blob.Data.Count} bytes";
                case Frame.Set set:
                    return $"set {set.Id} {Join(set.Items)}";
                case Frame.Map map:
                    return $"map {map.Id} {Join(map.Entries.Select(entry => entry.Key + "=" + entry.Value))}";
                default:
                    // Unknown is the only case left here, since Frame's private constructor allows
                    // no subclasses beyond its six nested cases.
                    Frame.Unknown unknown = (Frame.Unknown)frame;
                    return $"unknown {unknown.Id} kind {unknown.Kind}, {unknown.Payload.Count} bytes";
            }
        }
    }
}
