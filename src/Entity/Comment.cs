/*
 * Plain data record pairing a comment id with its description text, both null until assigned
 * through the two-argument constructor or the properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Commentの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Comment
    {
        [SerializeField]               int?    commentId    = null;
        [SerializeField]               string  description  = null;

        // デフォルト
        public Comment (){}

        /// <summary>
        /// Copies the arguments as given; an empty or null description is kept unchanged.
        /// </summary>
        public Comment (
            int?    commentId,   string  description )
        {
            this.commentId   = commentId;
            this.description = description;
        }

        //----
	    // プロパティ
	    //----
        public int? CommentId {
		    get { return commentId; }
		    set { commentId = value; }
	    }

        public string Description {
		    get { return description; }
		    set { description = value; }
	    }
    }
}
