# Makes the Resource class with Debian's aapt, as Xamarin.Android does; $1: the obj folder.
# aapt refuses upper case in file names: it gets a lower-cased copy, and the names get their case back.
set -e
rm -rf "$1res" && mkdir -p "$1res" "$1gen" && cp -r Resources/. "$1res"
for f in "$1"res/*/*; do l=$(dirname "$f")/$(basename "$f" | tr A-Z a-z); [ "$f" = "$l" ] || mv "$f" "$l"; done
aapt package -f -J "$1gen" -M Properties/AndroidManifest.xml -S "$1res" -I /usr/share/android-framework-res/framework-res.apk
casi=$(for f in Resources/*/*; do b=$(basename "${f%.*}"); echo "s/ $(echo "$b" | tr A-Z a-z)=/ $b=/;"; done)
{ echo '[assembly: Android.Runtime.ResourceDesigner("CylaNo.Resource")]'
  sed -E "s/^package .*;/namespace CylaNo {/; s/public final class R/public partial class Resource/; s/public static final class (.)/public partial class \U\1/; s/public static final int/public const int/; $casi" "$1gen/R.java"
  echo '}'; } > "$1Resource.designer.cs"
