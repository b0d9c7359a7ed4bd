using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework.Content;

namespace thaums {
    class PackedContentManager : ContentManager {
        ZipArchive archive;

        public PackedContentManager(IServiceProvider serviceProvider) :
            base(serviceProvider) {
        }

        /// <summary>
        /// A loose Content folder takes priority; otherwise assets are read from Content.xnbz.
        /// </summary>
        protected override Stream OpenStream(string assetName) {
            if (Directory.Exists(this.RootDirectory)) {
                return base.OpenStream(assetName);
            }

            if (this.archive == null) {
                // The archive opens once on first use and stays open until Unload.
                var zip = new FileStream(this.RootDirectory + ".xnbz", FileMode.Open, FileAccess.Read, FileShare.Read);
                this.archive = new ZipArchive(zip, ZipArchiveMode.Read);
            }

            foreach (var entry in this.archive.Entries) {
                // Entry names must match the asset path plus .xnb exactly, including separators
                // and case.
                if (entry.FullName == assetName + ".xnb") {
                    // MonoGame's readers take a block in one Read call, which an entry's inflating
                    // stream may answer in part, so the entry is read into memory first.
                    var stream = new MemoryStream();
                    using (var inflating = entry.Open()) {
                        inflating.CopyTo(stream);
                    }
                    stream.Position = 0;
                    return stream;
                }
            }

            // A missing entry falls back to the base loader, which will look for a loose file.
            return base.OpenStream(assetName);
        }

        public override void Unload() {
            base.Unload();

            if (this.archive != null) {
                // Cleared so that a later load opens the archive again.
                this.archive.Dispose();
                this.archive = null;
            }
        }
    }
}
