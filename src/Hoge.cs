/*
 * Holds a nullable id tagged with a CustomField statement and a name, each behind a get/set
 * property.
 */
using UnityEngine;

public class Hoge : System.Object {

    [CustomField( Statement = "PRIMARY KEY AUTOINCREMENT" )]
    int? hogeId;
	public int? HogeId
	{
			get { return hogeId;  }
			set { hogeId = value; }
	}
    string hogeName;
	public string HogeName
	{
			get { return hogeName;  }
			set { hogeName = value; }
	}
}
