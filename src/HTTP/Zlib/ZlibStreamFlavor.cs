/*
 * Names three stream formats, ZLIB, DEFLATE and GZIP, as enum values.
 */
namespace HTTP.Zlib
{
    enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
