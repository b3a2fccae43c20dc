/*
 * Watches content files and reloads each one while the game runs whenever its last-write time
 * changes. registerUpdate stores a file's current timestamp. updateResources is meant to be called
 * repeatedly: it compares each stored timestamp with the disk, calls updateContent on every item
 * that changed, and then stores the new time. getRootContentPath finds the content folder by
 * climbing up from the executable's location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Fenestro
{
    public static class LiveUpdater
    {
        private class UpdateObject
        {
            public Updateable u;
            public long lastUpdated;
        }

        /// <summary>
        /// Each new registration is inserted at the front, so a poll visits items newest first.
        /// </summary>
        private static List<UpdateObject> updateList = new List<UpdateObject>();

        public static Engine game;

        public static void registerUpdate(Updateable u)
        {
            UpdateObject obj = new UpdateObject();
            obj.u = u;
            // Recording the time at registration keeps an unchanged file from reloading on the
            // first poll.
            obj.lastUpdated = (File.GetLastWriteTime(obj.u.getPath())).Ticks;
            updateList.Insert(0, obj);
        }

        public static void updateResources()
        {
            foreach (UpdateObject u in updateList)
            {
                if (File.Exists(u.u.getPath()))
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(u.u.getPath());
                    // Any change in the time causes a reload, including going back to an older
                    // time.
                    if (lastWriteTime.Ticks != u.lastUpdated)
                    {
                        u.u.updateContent();
                        // The time is read again after the reload instead of reusing
                        // lastWriteTime.
                        u.lastUpdated = File.GetLastWriteTime(u.u.getPath()).Ticks;
                    }
                }
            }
        }

        public static String getRootContentPath()
        {
            var PathToContentFiles = Assembly.GetExecutingAssembly().Location;

            // Moves up one directory per pass until the current path contains a Fenestro folder or
            // is the root.
            while (!Directory.Exists(Path.GetFullPath(Path.Combine(PathToContentFiles, "Fenestro/"))) && Path.GetPathRoot(PathToContentFiles) != PathToContentFiles)
            {
                PathToContentFiles = Path.GetFullPath(Path.Combine(PathToContentFiles, "../"));
            }

            return Path.GetFullPath(Path.Combine(PathToContentFiles, "Fenestro/FenestroContent/"));
        }
    }
}
