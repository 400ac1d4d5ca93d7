#!/usr/bin/env python3
# Stand-in for the weather feed Weather2Reg reads (GET /ig/api?weather=CITY&hl=LANG answering an
# xml_api_reply/weather document). Serves on 127.0.0.1 from a JSON file of cities (see cities.json):
#   python3 server.py --port N --data FILE     (port 0 picks a free port; the port is printed on stdout)
# Each city gives its unit_system ("US": temperatures in F, "SI": in C); the current temperature is
# given once in that unit and the feed's other one is worked out. An unknown city gets the problem reply.
# hl is accepted but the texts are those of the file.
import argparse, json, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs
from xml.sax.saxutils import quoteattr


def element(name, values, keys):
    return "<%s>%s</%s>" % (name, "".join("<%s data=%s/>" % (k, quoteattr(str(values[k]))) for k in keys), name)


def reply(query, cities):
    c = cities.get(query.strip().lower())
    if c is None:
        return '<?xml version="1.0"?><xml_api_reply version="1"><weather><problem_cause data=""/></weather></xml_api_reply>'
    units = c["unit_system"]
    cur = dict(c["current"])
    t = float(cur.pop("temp"))
    cur["temp_f"] = round(t) if units == "US" else round(t * 9 / 5 + 32)
    cur["temp_c"] = round(t) if units == "SI" else round((t - 32) * 5 / 9)
    cur["icon"] = "/ig/images/weather/%s.gif" % cur["icon"]
    info = {"city": c["city"], "postal_code": query, "unit_system": units,
        "current_date_time": time.strftime("%Y-%m-%d %H:%M:%S +0000", time.gmtime())}
    days = []
    for f in c["forecast"]:
        f = dict(f, icon="/ig/images/weather/%s.gif" % f["icon"])
        days.append(element("forecast_conditions", f, ["day_of_week", "low", "high", "icon", "condition"]))
    return ('<?xml version="1.0"?><xml_api_reply version="1"><weather module_id="0" tab_id="0">'
        + element("forecast_information", info, ["city", "postal_code", "current_date_time", "unit_system"])
        + element("current_conditions", cur, ["condition", "temp_f", "temp_c", "humidity", "icon", "wind_condition"])
        + "".join(days) + "</weather></xml_api_reply>")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        u = urlparse(self.path)
        if u.path != "/ig/api":
            self.send_error(404)
            return
        body = reply(parse_qs(u.query).get("weather", [""])[0], self.server.cities).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=0)
    p.add_argument("--data", required=True)
    a = p.parse_args()
    with open(a.data, encoding="utf-8") as f:
        cities = {k.lower(): v for k, v in json.load(f).items()}
    server = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    server.cities = cities
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
