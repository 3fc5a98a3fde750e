// Stands in for Android.OS.Bundle (Mono.Android): the saved state handed to OnCreate.
namespace Android.OS;

public class Bundle
{
}
