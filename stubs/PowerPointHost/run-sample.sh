#!/usr/bin/env bash
# The host example on a sample deck: stores a publication on Parse Server, writes a published
# deck that names it, opens it in the host and moves through its slide show. Needs Parse Server
# and the hub stand-in running and the solution built (see README.md).
set -euo pipefail
cd "$(dirname "$0")/../.."
parse=${ALROLIN_PARSE_SERVER:-http://127.0.0.1:1337/parse/}
post() {
    curl -sf -X POST -H "X-Parse-Application-Id: ${ALROLIN_PARSE_APP_ID:-alrolin}" -H 'Content-Type: application/json' \
        -d "$2" "${parse%/}/classes/$1" | sed -E 's/.*"objectId":"([^"]+)".*/\1/'
}
presentation=$(post Presentation '{"Title":"Sample"}')
id=$(post Publication '{"Code":"'$((RANDOM % 900000 + 100000))'","MaxSlideShown":0,"IsUploadCompleted":true,
 "PublishedAt":{"__type":"Date","iso":"2020-01-01T00:00:00Z"},"ValidUntil":{"__type":"Date","iso":"2099-01-01T00:00:00Z"},
 "Presentation":{"__type":"Pointer","className":"Presentation","objectId":"'$presentation'"}}')
deck=$(mktemp -d)/Published.pptx
printf 'final true\ntag AlroLin.Id=%s\nslide\nslide hidden\nslide\nslide\n' "$id" > "$deck"
{ echo "open $deck"; sleep 3; printf 'show\nnext\nnext\nprev\n'; sleep 2; echo quit; } |
    mono stubs/PowerPointHost/bin/Debug/net48/PowerPointHost.exe AlsazoAlroLinPowerPoint/bin/Debug/net48/Alsazo.AlroLin.PowerPoint.dll
echo "publication $id on the server:"
curl -sf -H "X-Parse-Application-Id: ${ALROLIN_PARSE_APP_ID:-alrolin}" "${parse%/}/classes/Publication/$id"; echo
