/*
 * Wraps LitJson's JsonMapper after registering conversions in a static constructor, which runs
 * before the first ToObject or ToJson call. Floats are written as doubles, and when reading,
 * doubles fill float members and JSON integers fill long members. GameDataManager uses this
 * wrapper for its file data.
 */
using LitJson;
using System;

public class JsonMapper {

    static JsonMapper() {

        LitJson.JsonMapper.RegisterExporter<Single>((Single obj, JsonWriter writer) => {
            writer.Write(Convert.ToDouble(obj));
        });
        LitJson.JsonMapper.RegisterImporter<Double, Single>((Double input) => {
            return Convert.ToSingle(input);
        });
        // Lets JSON integers populate long fields, such as the long? time fields on the entity
        // classes.
        LitJson.JsonMapper.RegisterImporter<int, long>((int input) => {
            return Convert.ToInt64(input);
        });
    }

    public static T ToObject<T>(string json) {
         return LitJson.JsonMapper.ToObject<T>(json);
    }

    public static string ToJson(object obj) {
         return LitJson.JsonMapper.ToJson(obj);
    }
}
