/*
 * Begin is a coroutine that times each block from its own start: it waits until the block's start
 * time, shows the text, waits until the end time, and then clears it.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    // Shows a cinematic's subtitles, written in the SubRip form (a number, "00:00:01,000 --> 00:00:03,500", the text).
    public class SubtitleDisplayer : MonoBehaviour
    {
        public Text SubtitleText;

        public IEnumerator Begin(TextAsset subtitleAsset)
        {
            float startTime = Time.time;
            // Removing carriage returns first lets files with Windows line endings split on blank
            // lines too.
            string[] blocks = subtitleAsset.text.Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string block in blocks)
            {
                string[] lines = block.Trim().Split('\n');
                // Blocks without a number, a time line and at least one text line are skipped.
                if (lines.Length < 3)
                {
                    continue;
                }

                string[] times = lines[1].Split(new[] { "-->" }, StringSplitOptions.None);
                float from = ReadTime(times[0]);
                float to = ReadTime(times[1]);

                while (Time.time - startTime < from)
                {
                    yield return null;
                }

                // Text of several lines is joined again from the third line on.
                SubtitleText.text = string.Join("\n", lines, 2, lines.Length - 2);

                while (Time.time - startTime < to)
                {
                    yield return null;
                }

                SubtitleText.text = "";
            }
        }

        private static float ReadTime(string time)
        {
            // For example, "00:01:02,500" gives 62.5 seconds.
            return (float)TimeSpan.ParseExact(time.Trim(), @"hh\:mm\:ss\,fff", CultureInfo.InvariantCulture).TotalSeconds;
        }
    }
}
