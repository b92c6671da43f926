using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    /// <summary>
    /// Class that holds information about an item from a ListView
    /// </summary>
    public class UIListItem
    {
        /// <summary>
        /// The fields are set only in the constructor and exposed read-only, so an item does not
        /// change after creation. Null img or txt is stored as is.
        /// </summary>
        private string _image;
        private string _text;
        private int _index;

        /// <summary>
        /// initialize a listItem
        /// </summary>
        /// <param name="img"></param>
        /// <param name="txt"></param>
        /// <param name="index"></param>
        public UIListItem(string img, string txt, int index)
        {
            _image = img;
            _text = txt;
            _index = index;
        }



        public string Image
        {
            get { return _image; }
        }

        public string Text
        {
          get { return _text; }
        }

        public int  Index
        {
          get { return _index; }
        }
      
    }
}
