using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;

using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;

using LiveTileAgent;
using PressEngine;

namespace Cytedex.Utils
{
    public class LiveTileCreator
    {
        private static string tilePath;

        private static string DEFAULT_TILE_SMALL;
        private static string DEFAULT_TILE_MEDIUM;
        private static string DEFAULT_TILE_LARGE;

        private static string LUETUIMMAT_TILE_SMALL;
        private static string RAHA_TILE_SMALL;
        private static string YRITYS_TILE_SMALL;
        private static string AUTO_TILE_SMALL;

        static LiveTileCreator()
        {
            // Windows Phone 8.1 and later use the Tiles81 icon set. For example, 8.0 gives
            // /Icons/Tiles/, while 8.1 or 10.0 gives /Icons/Tiles81/.
            if (Environment.OSVersion.Version.Major > 8
                || (Environment.OSVersion.Version.Major == 8 && Environment.OSVersion.Version.Minor >= 1))
            {
                tilePath = "/Icons/Tiles81/";
            }
            else
            {
                tilePath = "/Icons/Tiles/";
            }

            DEFAULT_TILE_SMALL = tilePath + "main_159x159.png";
            DEFAULT_TILE_MEDIUM = tilePath + "main_336x336.png";
            DEFAULT_TILE_LARGE = tilePath + "main_691x336.png";

            LUETUIMMAT_TILE_SMALL = tilePath + "luetuimmat_159x159.png";
            RAHA_TILE_SMALL = tilePath + "raha_159x159.png";
            YRITYS_TILE_SMALL = tilePath + "yritys_159x159.png";
            AUTO_TILE_SMALL = tilePath + "auto_159x159.png";
        }

        /// <summary>
        /// Checks whether the given Section has an associated Live Tile.
        /// </summary>
        /// <param name="section">the section</param>
        /// <returns>true, if the section has a Live Tile, otherwise false</returns>
        public static bool LiveTileExists(Section section)
        {
            // Tiles are matched by a substring of their navigation URI, so this depends on the
            // "section=" query built in addSectionTile. Any URI containing "section=" plus this id
            // counts as a match.
            ShellTile sectionTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("section=" + section.Id));
            return sectionTile != null;
        }

        /// <summary>
        /// Adds the given Section to Windows Phone start screen as a Secondary Live Tile.
        /// </summary>
        /// <param name="section">the section</param>
        public static void AddSecondaryLiveTile(Section section)
        {
            // Checking first avoids creating a second tile for the same navigation URI.
            if (!LiveTileExists(section))
            {
                addSectionTile(section);
            }
        }

        /// <summary>
        /// Removes a Secondary Live Tile from Windows Phone start screen.
        /// </summary>
        /// <param name="section">the section</param>
        public static void RemoveSecondaryLiveTile(Section section)
        {
            if (LiveTileExists(section))
            {
                removeSectionTile(section);
            }
        }

        /// <summary>
        /// Starts the Live Tile Agent scheduling.
        /// </summary>
        /// <returns>True for success, false for failure.</returns>
        public static bool StartLiveTileAgent()
        {
            bool result = true;
            try
            {
                // The task name is the key for Find and Remove. Removing the old task before
                // adding reschedules it instead of duplicating it.
                PeriodicTask task = new PeriodicTask("LiveTileAgent");
                task.Description = "Cytedex live tile agent";

                // Remove any existing task
                if (ScheduledActionService.Find(task.Name) != null)
                    ScheduledActionService.Remove(task.Name);

                ScheduledActionService.Add(task);
            }
            catch (InvalidOperationException exception)
            {
                // Failures are told apart only by message text. Only the disabled case clears the
                // tiles and reports false.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    // User has disabled background agents for the application
                    // or
                    // User has disabled background agents for "Phone Service"
                    // due to the fact it is running low on memory
                    ResetTiles();
                    result = false;
                    
                }
                if (exception.Message.Contains("BNS Error: The maximum number of ScheduledActions of this type have already been added."))
                {
                    // No user action is required. The system prompted the user
                    // when the user set up the first background agent.
                }
            }
            catch (Exception)
            {
            }

            // Any other exception, including the maximum-count one, still returns true.
            return result;
       }

        /// <summary>
        /// Updates the Live Tiles. The update is executed asynchronously.
        /// </summary>
        /// <param name="delaySeconds">The amount in seconds after the method call when the update is executed.</param>
        public static void UpdateLiveTilesAsync(uint delaySeconds)
        {
            updateTilesAsync(delaySeconds);
        }

        // Section, that needs to be added to the phone start screen
        private static void addSectionTile(Section section)
        {
            Uri backgroundImage;

            // Only these four section ids get their own small icon. Any other id gets the default,
            // and the medium and wide images are always the defaults.
            if (section.Id == "luetuimmat")
            {
                backgroundImage = new Uri(LUETUIMMAT_TILE_SMALL, UriKind.Relative);
            }
            else if (section.Id == "sijoittaminen")
            {
                backgroundImage = new Uri(RAHA_TILE_SMALL, UriKind.Relative);
            }
            else if (section.Id == "yrittaminen")
            {
                backgroundImage = new Uri(YRITYS_TILE_SMALL, UriKind.Relative);
            }
            else if (section.Id == "auto")
            {
                backgroundImage = new Uri(AUTO_TILE_SMALL, UriKind.Relative);
            }
            else
            {
                backgroundImage = new Uri(DEFAULT_TILE_SMALL, UriKind.Relative);
            }

            FlipTileData TileData = new FlipTileData()
            {
                Title = section.Name,
                SmallBackgroundImage = backgroundImage,
                BackgroundImage = new Uri(DEFAULT_TILE_MEDIUM, UriKind.Relative),
                WideBackgroundImage = new Uri(DEFAULT_TILE_LARGE, UriKind.Relative),
            };

            // This query must keep the "section=" form that LiveTileExists and removeSectionTile
            // search for.
            var uri = new Uri("/Views/SectionsPage.xaml?section=" + section.Id, UriKind.Relative);

            try
            {
                // The third argument lets the tile be resized to wide. On failure the tile is not
                // created and no refresh is scheduled.
                ShellTile.Create(uri, TileData, true);
                updateTilesAsync(3);
            }
            catch (Exception)
            {
            }
        }

        // Removes the Secondary Live Tile with specific "section"-query parameter
        private static void removeSectionTile(Section section)
        {
            ShellTile sectionTile;
            try 
            {
                sectionTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("section=" + section.Id));
                if (sectionTile != null)
                {
                    sectionTile.Delete();
                }
            }
            catch (Exception)
            {
            }
        }

        // Resets the Live Tiles in case the agents are disabled
        private static void ResetTiles()
        {
            // This loop covers every active tile, including the application's main tile. Only the
            // back texts are blanked, so titles and images stay as they are.
            foreach (ShellTile tileToUpdate in ShellTile.ActiveTiles)
            {
                FlipTileData FlipTileData = new FlipTileData
                {
                    BackTitle = "",
                    BackContent = "",
                    WideBackContent = ""
                };

                tileToUpdate.Update(FlipTileData);
            }
        }

        private static void updateTilesAsync(uint delaySeconds)
        {
            // The timer ticks on the UI thread and is stopped on its first tick, so it fires only
            // once. The refresh itself runs on a worker thread.
            DispatcherTimer DelayedTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(delaySeconds)
            };

            DelayedTimer.Tick += (s, e) =>
            {
                DelayedTimer.Stop();

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = false;
                worker.WorkerSupportsCancellation = false;
                worker.DoWork += new DoWorkEventHandler(worker_updateTiles);
                worker.RunWorkerAsync();
            };

            DelayedTimer.Start();
        }

        private static void worker_updateTiles(object sender, DoWorkEventArgs e)
        {
            UpdateUtil.UpdateLiveTiles();
        }
    }
}
