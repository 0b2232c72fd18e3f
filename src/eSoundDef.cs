/*
 * Loads sound effects from the content pipeline under "sound/" and plays them through small pools
 * of instances, so one effect can sound several times at once. eSoundItemDef wraps one effect and
 * its pool. eSoundCollectionDef groups comma-separated variants and plays one at random or by
 * position. eSoundDef keeps one collection per sound element plus a looping music instance. Init
 * must run before any sound plays; until then the element list is empty and every Play and Stop
 * call does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace BoulderDashPortal.Code
{
    public class eSoundItemDef
    {
        private SoundEffect Data;
        /// <summary>
        /// All instances in the pool share the one loaded effect, and their count sets how many
        /// copies can sound at once.
        /// </summary>
        private List<SoundEffectInstance> Instance;

        public eSoundItemDef(ContentManager Content, string Name, int NumberOfInstances, bool Loop)
        {
            Instance = new List<SoundEffectInstance>();
            int I;

            // A count of zero or less still gives one instance.
            if (NumberOfInstances <= 0)
                NumberOfInstances = 1;

            Data = Content.Load<SoundEffect>("sound/" + Name);
            for (I = 0; I < NumberOfInstances; I++)
            {
                Instance.Add(Data.CreateInstance());
                Instance[I].IsLooped = Loop;
            }
        }

        /// <summary>
        /// With a single instance, a non-looping sound that is already playing restarts from the
        /// beginning, while a looping one that is playing is left alone. With several instances the
        /// first stopped one plays; paused instances are never picked. When every instance is busy
        /// the request is dropped, so an effect with 4 instances plays at most 4 copies at once.
        /// </summary>
        public void Play()
        {
            int I;

            if (Instance.Count == 1)
            {
                if (Instance[0].State == Microsoft.Xna.Framework.Audio.SoundState.Playing && !Instance[0].IsLooped)
                {
                    Instance[0].Stop();
                    Instance[0].Play();
                }
                else if (Instance[0].State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                    Instance[0].Play();
            }
            else
            {
                for (I = 0; I < Instance.Count; I++)
                    if (Instance[I].State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                    {
                        Instance[I].Play();
                        break;
                    }
            }
        }

        /// <summary>
        /// Only playing instances are stopped; paused ones stay paused.
        /// </summary>
        public void Stop()
        {
            int I;

            for (I = 0; I < Instance.Count; I++)
                if (Instance[I].State == Microsoft.Xna.Framework.Audio.SoundState.Playing)
                    Instance[I].Stop();
        }
    }

    public class eSoundCollectionDef
    {
        private List<eSoundItemDef> Items;
        private Random R;

        /// <summary>
        /// Each comma-separated name gets its own item and instance pool. A name repeated four
        /// times, as for boulder, loads four items and so allows four copies at once with one
        /// instance each.
        /// </summary>
        public eSoundCollectionDef(ContentManager Content, string Names, int NumberOfInstances, bool Loop)
        {
            string[] Split = Names.Split(new Char[] { ',' });
            int I;
            eSoundItemDef Item;

            Items = new List<eSoundItemDef>();
            for (I = 0; I < Split.Length; I++)
            {
                Item = new eSoundItemDef(Content, Split[I], NumberOfInstances, Loop);
                Items.Add(Item);
            }

            R = new Random();
        }

        public void Play()
        {
            int I;

            if (Items.Count > 1)
                I = R.Next(0, 10000) % (Items.Count);
            else
                I = 0;

            if (I >= 0 && I < Items.Count)
                Items[I].Play();
        }

        /// <summary>
        /// Picks a variant by its position in the name list; indexes outside the list are ignored.
        /// </summary>
        public void Play(int Index)
        {
            if (Index >= 0 && Index < Items.Count)
                Items[Index].Play();
        }

        public void Stop()
        {
            int I;

            for (I = 0; I < Items.Count; I++)
                Items[I].Stop();
        }
    }

    public class eSoundDef
    {
        private SoundEffect MusicData;
        public SoundEffectInstance Music;
        /// <summary>
        /// Positions in this list are reached by casting eSoundElementDef to int, so the order of
        /// the Add calls in Init decides which sound each enum value plays.
        /// </summary>
        private List<eSoundCollectionDef> Element;

        public eSoundDef()
        {
            Element = new List<eSoundCollectionDef>();
        }

        public void Init(ContentManager Content)
        {
            // This class only creates the music and sets it to loop; it never starts it. The music
            // is reached through the public Music field.
            MusicData = Content.Load<SoundEffect>("sound/music");
            Music = MusicData.CreateInstance();
            Music.IsLooped = true;

            Element.Add(new eSoundCollectionDef(Content,
                "diamond_fall_1,diamond_fall_2,diamond_fall_3,diamond_fall_4,diamond_fall_5,diamond_fall_6,diamond_fall_7,diamond_fall_8"
                , 1, false));

            Element.Add(new eSoundCollectionDef(Content,
                "rockford_move,rockford_move_2"
                , 2, false));

            Element.Add(new eSoundCollectionDef(Content,
                "inbox_explosion"
                , 1, false));

            Element.Add(new eSoundCollectionDef(Content,
                "boulder,boulder,boulder,boulder"
                , 1, false));

            Element.Add(new eSoundCollectionDef(Content,
                "diamond_get,diamond_get,diamond_get,diamond_get"
                , 1, false));

            Element.Add(new eSoundCollectionDef(Content,
                "explosion"
                , 4, false));

            Element.Add(new eSoundCollectionDef(Content,
                "amoeba"
                , 1, true));

            Element.Add(new eSoundCollectionDef(Content,
                "magic_wall"
                , 1, true));

            Element.Add(new eSoundCollectionDef(Content,
                "expanding_wall"
                , 4, false));

            Element.Add(new eSoundCollectionDef(Content,
                "flash"
                , 1, false));

            // Index 0 of this collection is timeout_9 and index 8 is timeout_1, which matters for
            // Play with an index.
            Element.Add(new eSoundCollectionDef(Content,
                "timeout_9,timeout_8,timeout_7,timeout_6,timeout_5,timeout_4,timeout_3,timeout_2,timeout_1"
                , 1, false));

        }

        /// <summary>
        /// Enum values with no matching collection are ignored.
        /// </summary>
        public void Play(eSoundElementDef SoundElement)
        {
            int I = (int)(SoundElement);
            if (I >= 0 && I < Element.Count)
                Element[I].Play();
        }

        public void Play(eSoundElementDef SoundElement, int VIndex)
        {
            int I = (int)(SoundElement);
            if (I >= 0 && I < Element.Count)
                Element[I].Play(VIndex);
        }

        public void Stop(eSoundElementDef SoundElement)
        {
            int I = (int)(SoundElement);
            if (I >= 0 && I < Element.Count)
                Element[I].Stop();
        }

        public void StopAll()
        {
            int I;

            for (I = 0; I < Element.Count; I++)
                Element[I].Stop();
        }

    }
}
